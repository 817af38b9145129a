/*
 * Carries device messages into the host core. On the driver host, camera messages become icon
 * states or events, and virtual-device messages become events followed by a state refresh of that
 * device's subtree. It also broadcasts JSON requests through the core's network manager and pairs
 * each reply with its waiting caller through a static map keyed by request id. Icon states follow
 * licensing, and unlicensed devices show fault.
 */
using ESProm.Addons.NDebug.Common;
using ESProm.Bastion.IKDv2;
using ESProm.Bastion.IKDv2.Devices;
using Fors.Bastion.Com;
using Intellect.Client;
using Intellect.Common;
using IntellectModels;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Device = Intellect.Client.Device;
using ESProm.Bastion.IKDv2.Sources;
using Intellect.Transport;

namespace Intellect.Messages
{
    public class BastionMessenger
    {
        #region private property
        private readonly IBCore _core;
        private readonly IntDrvClass _intDrv;
        #endregion

        #region fields NetMessages
        /// <summary>
        /// Shared by all instances; SendNetMessage treats a requestId of 0 as "take the next one",
        /// so the ids handed out start at 1.
        /// </summary>
        private static volatile int _netMsgId = 0;
        /// <summary>
        /// Pending replies keyed by request id; GetResponceAsync adds an entry, and it is removed
        /// only when ProcessServerResponse receives a reply with the same HostMsgId.
        /// </summary>
        private static volatile ConcurrentDictionary<long, TaskCompletionSource<string>> msgAwaitersTasks 
            = new ConcurrentDictionary<long, TaskCompletionSource<string>>();
        #endregion

        #region public property of class

        public bool EnabledDebugConsole { get; set; }
        public bool IsDriverHost => (_core as IBCore4).IsDriverHost();

        public IntPtr MainHandle => new IntPtr(_core.AppEnviron.MainWnd);

        public IClientSender Sender { get; }

        #endregion

        #region constructor

        internal BastionMessenger(IBCore core, IntDrvClass intDrv, IClientSender sender)
        {
            Sender = sender;
            _core = core;
            _intDrv = intDrv;

        }
        #endregion

        #region SendMessage
        /// <summary>
        /// Nothing happens for null input or for an SDN the core does not know. On the driver host
        /// only camera and virtual device types are handled and other types are ignored; any
        /// exception is swallowed.
        /// </summary>
        internal void SendMessage(Device device, DeviceMessageInfo message)
        {
            try
            {
                if (device == null || message == null)
                    return;

                var sbdevice = _core.DeviceManager.GetSubDeviceBySdn(device.SDN);

                if (sbdevice == null)
                    return;


                if (IsDriverHost)
                {
                    switch (sbdevice.DevType)
                    {
                        case (int)IBDeviceTypes.Camera:
                            ProcessCameraMsg(sbdevice, message);
                            break;
                        case (int)IBDeviceTypes.Virtual:
                            ProcessMessage(sbdevice, message);
                            RecursiveInitDevStates(sbdevice);
                            break;
                    }
                }
                else
                {
                    if (EnabledDebugConsole)
                        Utils.SendDebugMessage(message.ToString(device.Name));
                }

            }
            catch (Exception ex)
            {

                return;
            }
        }

        /// <summary>
        /// A positive requestId is reused, so a caller that already registered an awaiter can match
        /// the reply; 0 or less draws a fresh id. The message is broadcast as JSON tagged with the
        /// driver id and this host's socket number, and the id is returned.
        /// </summary>
        internal int SendNetMessage(NetRequestType msgType, int sdn, string data, int requestId = 0)
        {
            var _requestId = requestId > 0 ? requestId : ++_netMsgId;
            var msg = new NetMessage
            {
                MsgType = NetMsgType.Query,
                DataType = msgType,
                HostMsgId = _requestId,
                Sdn = sdn,
                HostId = _core.NetManager.SocketNo,
                IsOk = true,
                Data = data
            };
            var dataStr = JsonConvert.SerializeObject(msg);
            _core.NetManager.BroadcastMessage(dataStr,
                        DriverConst.DriverId,
                        _core.NetManager.SocketNo, false);

            return _requestId;
        }

        /// <summary>
        /// A reply whose HostMsgId has no waiting entry, such as one arriving after its caller
        /// stopped waiting, is dropped.
        /// </summary>
        internal void ProcessServerResponse(NetMessage aMsg)
        {
            if (msgAwaitersTasks.TryRemove(aMsg.HostMsgId, out TaskCompletionSource<string> tcs))
                tcs.SetResult(aMsg.Data);
        }

        /// <summary>
        /// Returns the reply text if it arrives within duration milliseconds, otherwise null;
        /// Result is read only once the task has completed.
        /// </summary>
        private async Task<string> GetResponceAsync(int aRequestId, int duration)
        {
            var tcs = new TaskCompletionSource<string>();
            msgAwaitersTasks[aRequestId] = tcs;

            await Task.WhenAny(new[] { Task.Delay(duration), tcs.Task });
            return tcs.Task.IsCompleted ? tcs.Task.Result : null;
        }

        public async Task<string> SendNetRequestWithResponceAsync(NetRequestType msgType, string aData = "", int aResponceTimeout = 30000)
        {
            // A numeric payload doubles as the target SDN: "42" sends Sdn 42 with Data "42". Any
            // other payload, including the empty default, sends Sdn -1.
            if (!int.TryParse(aData, out int sdn))
                sdn = -1;
            // The awaiter is registered before the request goes out, so a quick reply finds it.
            int _requestId = ++_netMsgId;
            var responce = this.GetResponceAsync(_requestId, aResponceTimeout);
            SendNetMessage(msgType, sdn, aData, _requestId);
            var result = await responce;

            return result;
        }
        #endregion

        #region Type Message

        /// <summary>
        /// For licensed state messages and for analytic messages that pass the analytic license
        /// check, recording maps to state 1 and out-of-limit maps to state 3. Any other code from
        /// them is recorded as an event and the icon is recomputed instead. Messages that fail the
        /// licence check set state 2.
        /// </summary>
        private void ProcessCameraMsg(IBSubDevice subDevice, DeviceMessageInfo message)
        {
            int state = 0;
            if ((message.Kind == DeviceMessageKind.State && subDevice.IsLicensing)
                || (message.Kind == DeviceMessageKind.Analytic && _intDrv.License.CheckAnalyticLicense(subDevice)))
            {
                switch (message.MessageCode)
                {
                    case (int)IBCameraStates.cRecording:
                        state = 1;
                        break;
                    case (int)IBCameraStates.cOutLimit:
                        state = 3;
                        break;
                    default:
                        ProcessMessage(subDevice, message);
                        ResetDeviceIconState(subDevice);
                        return;
                }

            }
            else
            {
                state = 2;
            }
            subDevice.State = state;
        }

        private void ProcessMessage(IBSubDevice subDevice, DeviceMessageInfo message)
        {
            // The event takes its time and text from the incoming message. When the device type
            // defines this code, its new state is added to the device's state history and stored
            // on the event before the core processes it.
            IBMsgRecord msg = _core.EventManager.CreateMessage(subDevice.SDN, message.MessageCode);

            msg.Time = message.Time;
            msg.DetectedStr = message.Data;
            var devMsg = (subDevice as IBSubDevice3).DevType.Messages.MessageByCode(msg.Code);
            if (devMsg != null)
            {
                var state = (subDevice as IBSubDeviceExtendedState).AddState(devMsg.NewState, DateTime.Now);
                msg.State = state;
            }

            if (message.Image != null)
                this.AttachMessageImage(message.Image, msg as IBMsgRecord2);
            _core.EventManager.ProcessMessage(msg);
        }

        /// <summary>
        /// The array is pinned so its address stays fixed while native code reads it, and the
        /// handle is freed in finally whether or not the attach throws. A record that is not an
        /// IBMsgRecord2 gets no image.
        /// </summary>
        private void AttachMessageImage(byte[] image, IBMsgRecord2 msgRecord2)
        {
            if (msgRecord2 == null)
                return;
            GCHandle gcHandle = GCHandle.Alloc(image, GCHandleType.Pinned);
            try
            {
                msgRecord2.AttachImage(gcHandle.AddrOfPinnedObject(), image.Length);
            }
            catch (Exception e)
            {
                if (EnabledDebugConsole)
                    Utils.SendDebugMessage($"{e.Message}\n{e.StackTrace}\n{e.InnerException}");
                return;
            }
            finally
            {
                gcHandle.Free();
            }
        }

        #endregion

        #region Change State
        public void ResetDeviceStates()
        {
            try
            {
                // Starts from the driver's own device for its port, so every device below it is
                // reset; errors are swallowed.
                var intDrvDev = _core.DeviceManager.GetDriverDevice(_intDrv.Port);
                RecursiveInitDevStates(intDrvDev);
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Depth first: the device itself, then each child in list order.
        /// </summary>
        private void RecursiveInitDevStates(IBSubDevice device)
        {
            ResetDeviceIconState(device);
            var children = (device as IBSubDevice2).InternalChildrenList;
            for (int i = 0; i < children.Count; i++)
            {
                RecursiveInitDevStates(children[i] as IBSubDevice);
            }
        }

        private void ResetDeviceIconState(IBSubDevice device)
        {
            if (device == null)
                return;
            // Fault is the default; only licensed devices take the state the driver reports for
            // their SDN.
            int state = (int)IBDeviceStates.fault;
            if (device.IsLicensing)
            {
                state = _intDrv.GetDeviceStateBySdn(device.SDN);
            }
            else if (device.DevType == (int)IBDeviceTypes.Camera)
            { state = (int)IBDeviceStates.fault; }
            device.State = state;
        }

        /// <summary>
        /// Works only on the driver host; a licensed device shows its DevState and an unlicensed
        /// one shows fault.
        /// </summary>
        public void UpdateIconState(Device device)
        {
            if (!IsDriverHost)
                return;

            var subDevice = _core.DeviceManager.GetSubDeviceBySdn(device.SDN);
            if (subDevice == null)
                return;
            var state = (int)IBDeviceStates.fault;
            if (subDevice.IsLicensing)
                state = (int)device.DevState;
            subDevice.State = state;

        }

        /// <summary>
        /// With forClientOnly set, the text is written only outside the driver host; passing false
        /// writes it in both cases.
        /// </summary>
        public void SendConsoleMessage(string msg, bool forClientOnly = true)
        {
            if(IsDriverHost && forClientOnly)
                return;
            Utils.SendDebugMessage(msg);
        }
        #endregion
    }

    /// <summary>
    /// Wire form of a network request or reply; HostMsgId pairs a reply with its request, and
    /// HostId holds the sender's socket number.
    /// </summary>
    public class NetMessage
    {
        public long HostId { get; set; }

        public long HostMsgId { get; set; }
        public string Data { get; set; }

        public int Sdn { get; set; }
        public NetMsgType MsgType { get; set; }
        public NetRequestType DataType { get; set; }

        public bool IsOk { get; set; }

        public NetMessage()
        { }
    }
}
