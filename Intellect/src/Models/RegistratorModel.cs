/*
 * Registrator node under the driver. Connection settings such as host, login, password and several
 * ports live in the core device's specific parameters with fixed defaults, and children added to
 * it are cameras. UpdateModel copies all of them back from a RegistratorInfoModel after the shared
 * fields.
 */
using Fors.Bastion.Com;
using IntellectModels;



using ESProm.Bastion.IKDv2;
using IntellectModels.ConfigModels;

namespace Intellect.Models
{
    public class RegistratorModel : DeviceModel
    {
        /// <summary>
        /// Held only in memory and starts as Connecting for every new wrapper; nothing here
        /// persists it.
        /// </summary>
        public RegistratorState State { get; set; } = RegistratorState.Connecting;

        public RegistratorModel(IBSubDevice coreDevice, DeviceModel parent, IBCore2 core) : base(coreDevice, parent, core)
        {
            InternalType = InternalDevType.Registrator;
        }

        public string Host
        {
            get => SpecificParams.ReadStr("Host", "127.0.0.1");
            set => SpecificParams.WriteStr("Host", value);
        }

        public string Login
        {
            get => SpecificParams.ReadStr("Login", "");
            set => SpecificParams.WriteStr("Login", value);
        }

        public int Port
        {
            // Unset ports read as 8085 here, 554 for RTSP, 40000 for the HTTP server and 80 for
            // scripts.
            get => SpecificParams.ReadInt("Port", 8085);
            set => SpecificParams.WriteInt("Port", value);
        }

        public int RtspPort
        {
            get => SpecificParams.ReadInt("RtspPort", 554);
            set => SpecificParams.WriteInt("RtspPort", value);
        }

        public int HttpServerPort
        {
            get => SpecificParams.ReadInt("HttpServerPort", 40000);
            set => SpecificParams.WriteInt("HttpServerPort", value);
        }

        public int HttpScriptPort
        {
            get => SpecificParams.ReadInt("HttpScriptPort", 80);
            set => SpecificParams.WriteInt("HttpScriptPort", value);
        }

        public string Password
        {
            get => SpecificParams.ReadStr("Password", "");
            set => SpecificParams.WriteStr("Password", value);
        }

        protected override int GetTypeForNestedDevice()
        {
            // AddNestedDevice therefore creates camera core devices under a registrator.
            return (int) DevType.Camera;
        }

        public override void UpdateModel(DeviceInfoModel model)
        {
            base.UpdateModel(model);
            // A direct cast, unlike the as casts elsewhere, so an info model of another type
            // throws InvalidCastException here.
            var regModel = (RegistratorInfoModel) model;
            Host = regModel.HostName;
            Login = regModel.Login;
            Password = regModel.Password;
            Port = regModel.Port;
            RtspPort = regModel.RtspPort;
            HttpServerPort = regModel.HttpServerPort;
            HttpScriptPort = regModel.HttpScriptPort;
        }
    }
}
