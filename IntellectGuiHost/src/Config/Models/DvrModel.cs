/*
 * Video recorder node whose children are cameras, together with the container for what the SDK
 * reports about a recorder. The constructor copies the connection fields and rebuilds nested
 * cameras. A camera can be added through the GUI overload or through DeviceModel.AddNestedDevice.
 * Either way it passes through PrepareNewNestedDeviceModel, which gives it a free input, a unique
 * name and an analytics license before the base method appends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IntellectModels;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.Models
{
    /// <summary>
    /// Result type of IClientProxySdk.GetRegistratorInfo, returned by GetDvrInfo.
    /// </summary>
    public class DvrConnectionInfo
    {
        public IEnumerable<GuiCamInfo> CamsInfo { get; set; }
        public bool Connected { get; set; }
        public RegistratorState State { get; set; }
    }

    /// <summary>
    /// Модель видеорегистратора
    /// </summary>
    public class DvrModel : DeviceModel
    {
        /// <summary>
        /// Lowest input number handed out; a camera input at or below it counts as unassigned.
        /// </summary>
        private static int START_CAM_INPUT = 0;

        public RegistratorState State { get; set; } = RegistratorState.Disconnect;
        public DvrModel(DeviceInfoModel model, IClientProxySdk clientSdk)
            : base(model, clientSdk)
        {
            var dvr = (RegistratorInfoModel)model;
            Host = dvr.HostName;
            Port = dvr.Port;
            Password = dvr.Password;
            Login = dvr.Login;
            RtspPort = dvr.RtspPort;
            HttpServerPort = dvr.HttpServerPort;
            HttpScriptPort = dvr.HttpScriptPort;

            for (int i = 0; i < dvr.Nested?.Count; ++i)
            {
                _nestedDeviceList.Add(DeviceModelFactory.Create(dvr.Nested[i], clientSdk));
            }
        }

        public string Host { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public int RtspPort { get; set; }

        public int HttpServerPort { get; set; }

        public int HttpScriptPort { get; set; }

        public DvrConnectionInfo GetDvrInfo()
        {
            return Sdk.GetRegistratorInfo(this);
        }

        /// <summary>
        /// A failure in any step is logged with its message, stack trace and inner exception and
        /// then swallowed, so the camera is still appended even if it got no input, name or
        /// license.
        /// </summary>
        protected override void PrepareNewNestedDeviceModel(DeviceModel deviceModel)
        {
            base.PrepareNewNestedDeviceModel(deviceModel);

            var model = deviceModel as CameraModel;
            try
            {
                GetCameraInput(model);
                GetNameNestedDevice(model);

                // временно добавляем каждой камере лицензию на аналитику
                model.AddAnalyticLicense();
            }
            catch (Exception e)
            {
                Logger.WriteEntry($"{e.Message}\n{e.StackTrace}\n{e.InnerException}", LoggerMsgLevel.Release);
            }
        }

        protected override int GetTypeCodeForNestedDevice()
        {
            return DevTypeCode.Camera; // код универсальной камеры
        }

        public override InternalDevType GetInternalDevType()
        {
            return InternalDevType.DVR;
        }

        /// <summary>
        /// An input above START_CAM_INPUT is kept as given, even if a sibling uses it. Otherwise
        /// the lowest free number from 0 is taken, so siblings on 0, 1 and 3 give the new camera 2.
        /// Cast&lt;CameraModel&gt; requires every existing child to be a camera.
        /// </summary>
        private void GetCameraInput(CameraModel model)
        {
            // присваиваем новой камериме свободный номер входа
            var tempInput = START_CAM_INPUT;
            if (model.Input <= START_CAM_INPUT)
            {
                while (true)
                {
                    var con = NestedDeviceList.Cast<CameraModel>().All(x => x.Input != tempInput);
                    if (con)
                    {
                        break;
                    }

                    tempInput++;
                }
                model.Input = tempInput;
            }
        }

        /// <summary>
        /// A non-empty name is kept, so a name passed in from the GUI survives; otherwise the
        /// lowest free numbered name from 1 is chosen, compared case-insensitively.
        /// </summary>
        private void GetNameNestedDevice(CameraModel model)
        {
            if (model == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(model.Name))
            {
                return;
            }

            var i = 1;
            var tempName = $"Камера {i}";

            if (!HasNestedDevice)
            {
                model.Name = tempName;
                return;
            }

            while (true)
            {
                if (NestedDeviceList.All(x => !string.Equals(x.Name, tempName, StringComparison.OrdinalIgnoreCase)))
                {
                    model.Name = tempName;
                    return;
                }

                tempName = $"Камера {++i}";
            }
        }

        /// <summary>
        /// nestedDevType must be Camera, because the template is cast to CameraInfoModel and
        /// dereferenced. The GUI's input and name go into the template, and preparation keeps them
        /// when the input is above zero and the name is non-empty.
        /// </summary>
        public DeviceModel AddNestedDevice(GuiCamInfo guiCamInfo, InternalDevType nestedDevType)
        {
            DeviceInfoModel nestedCoreDevice = DeviceInfoFactory.Create(GetTypeCodeForNestedDevice(), nestedDevType);
            (nestedCoreDevice as CameraInfoModel).Input = guiCamInfo.Input;
            nestedCoreDevice.Name = guiCamInfo.Name;
            return AddNestedDevice(nestedDevType, nestedCoreDevice);
        }
    }
}
