/*
 * Represents one node of a device tree built from a DeviceModel. Each node keeps its model's
 * identity and active flag, a link to its parent, a link to the shared root driver object, and
 * optionally child nodes created through DeviceFactory. Subclasses pass a raw server or camera
 * state to SetDeviceState, which maps it to the common DeviceState. SendBastionStateMsg looks up
 * the message for a state, stamps it with the event time and hands it to the root's messenger.
 * Done, DoDone and Exit walk down the tree so each call reaches the nested devices.
 */
using Intellect.Common;
using Intellect.Messages;
using Intellect.Models;
using IntellectModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Intellect.Client
{
    public class Device
    {
        /// <summary>
        /// Root is assigned before the children are built, so every child created by DeviceFactory
        /// receives this node as parent and the same root. Children are built only when
        /// createNestedDevice is true and the model reports nested devices. Otherwise the list is
        /// empty rather than null.
        /// </summary>
        public Device(DeviceModel model, Device parent, IntDrvClass root, bool createNestedDevice = false)
        {
            SDN = model.SDN;
            Parent = parent;
            Root = root;
            Name = model.Name;
            IsActive = model.IsActive;
            if (createNestedDevice && model.HasNestedDevice)
                NestedDeviceList = new List<Device>(model.NestedDeviceList.Select(x => DeviceFactory.Create(x, this, Root)));
            else
                NestedDeviceList = new List<Device>();
        }

        public bool IsActive { get; }
        /// <summary>
        /// Презентер для отправки сообщений в клиента/монитор/серверную часть.
        /// </summary>
        internal BastionMessenger Messenger => Root?.Messenger;

        internal IntDrvClass Root { get; private set; }

        public string Name { get; }

        public int SDN { get; }

        public Device Parent { get; }

        public List<Device> NestedDeviceList { get; private set; }

        public DeviceState DevState { get; private set; }

        public virtual void Initialize()
        {
            DevState = DeviceState.Not;
        }

        /// <summary>
        /// The boxed state is cast according to the runtime type of this device: registrator codes
        /// for IServer devices and camera codes for Camera. Any other device type, or a code with
        /// no case, falls through to DeviceState.Not. Example: a Camera given CameraState.NO_SIGNAL
        /// yields Trouble.
        /// </summary>
        private DeviceState ConvertDeviceState(object state)
        {
            if (this is IServer)
            {
                // Only REC_NORMAL counts as Normal and only REC_TUNING as Active. Every other
                // listed registrator code is reported as Trouble.
                switch ((RegistratorState)state)
                {
                    case RegistratorState.REC_NORMAL:
                        return DeviceState.Normal;
                    case RegistratorState.NOT_USED:
                        return DeviceState.Trouble;
                    case RegistratorState.REC_TUNING:
                        return DeviceState.Active;
                    case RegistratorState.REC_LIMIT:
                        return DeviceState.Trouble;
                    case RegistratorState.REC_SUSPEND:
                        return DeviceState.Trouble;
                    case RegistratorState.REC_NO_DISC:
                        return DeviceState.Trouble;
                    case RegistratorState.CONNECTING:
                        return DeviceState.Trouble;
                    default:
                        break;
                }
            }
            else if (this is Camera)
            {
                // ALARM, RECOVER_ALARM and SETTINGS_RECEIVED all collapse into Alarm. Both live
                // resume and archive pause count as Normal.
                switch ((CameraState)state)
                {
                    case CameraState.CAM_RESUME:
                        return DeviceState.Normal;
                    case CameraState.ALARM:
                    case CameraState.RECOVER_ALARM:
                    case CameraState.SETTINGS_RECEIVED:
                        return DeviceState.Alarm;
                    case CameraState.NO_SIGNAL:
                        return DeviceState.Trouble;
                    case CameraState.PAUSE_PLAY_ARCH:
                        return DeviceState.Normal;
                    case CameraState.NOT_USED:
                        return DeviceState.Not;
                }
            }
            return DeviceState.Not;
        }

        protected void SetDeviceState(object state)
        {
            DevState = ConvertDeviceState(state);
        }

        /// <summary>
        /// Nothing is sent when no message is defined for this device and state. The message found
        /// has its Time set to the event time before it is passed on.
        /// </summary>
        protected void SendBastionStateMsg(object state, DateTime time)
        {
            var info = DeviceMessageInfoList.GetMsgFor(this, state);
            if (info == null)
                return;
            // установить время события
            info.Time = time;
            Messenger?.SendMessage(this, info);
        }

        /// <summary>
        /// The recursion reaches every level of the tree and skips null entries.
        /// </summary>
        public virtual void Done()
        {

            if (NestedDeviceList != null)
                if (NestedDeviceList.Count > 0)
                    foreach (var item in NestedDeviceList)
                        item?.Done();
        }

        /// <summary>
        /// This walks the whole subtree in list order and skips null children.
        /// </summary>
        public virtual void DoDone()
        {
            NestedDeviceList?.ForEach(x => x?.DoDone());
        }

        public virtual void Exit()
        {
            if (NestedDeviceList != null)
                if (NestedDeviceList.Count > 0)
                    foreach (var item in NestedDeviceList)
                        item?.Exit();
        }

        /// <summary>
        /// The base device reports a licence id of 0, and subclasses can override this.
        /// </summary>
        public virtual uint GetLicenseId()
        {
            return 0;
        }
    }
}
