/*
 * Recognize server node holding a host and port, whose camera children are rebuilt from the info
 * model in the constructor. It is created from a RegistratorInfoModel whose IsRecognizeServer flag
 * is set. GetServerInfo asks the SDK for the server's state by host and port.
 */
using System;

using IntellectModels;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.Models
{
    /// <summary>
    /// Модель сервера распознавания
    /// </summary>
    public class RecognizeServerModel : DeviceModel
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public RegistratorState State { get; set; } = RegistratorState.Disconnect;

        public RecognizeServerModel(DeviceInfoModel model, IClientProxySdk sdk) : base(model, sdk)
        {
            var dvr = (RegistratorInfoModel)model;
            Host = dvr.HostName;
            Port = dvr.Port;

            for (int i = 0; i < dvr.Nested?.Count; ++i)
            {
                _nestedDeviceList.Add(DeviceModelFactory.Create(dvr.Nested[i], sdk));
            }
        }

        public RecognizeServerInfo GetServerInfo()
        {
            return Sdk.GetRecognizeSererInfo(Host, Port);
        }

        /// <summary>
        /// Because this throws, adding a child without a ready template throws
        /// NotImplementedException.
        /// </summary>
        protected override int GetTypeCodeForNestedDevice()
        {
            throw new NotImplementedException();
        }

        public override InternalDevType GetInternalDevType()
        {
            return InternalDevType.RecognizeServer;
        }
    }
}
