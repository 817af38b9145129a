/*
 * Recognition server variant of a registrator core device. It stores only a host and a port, under
 * the same keys RegistratorModel uses, and it marks its internal type so that Create picks this
 * class whenever the core device is wrapped.
 */
using Fors.Bastion.Com;
using IntellectModels;



using System;
using ESProm.Bastion.IKDv2;
using IntellectModels.ConfigModels;

namespace Intellect.Models
{
    public class RecognizeServerModel : DeviceModel
    {
        public RecognizeServerModel(IBSubDevice coreDevice, DeviceModel parent, IBCore2 core) : base(coreDevice, parent, core)
        {
            InternalType = InternalDevType.RecognizeServer;
        }

        public string Host
        {
            get => SpecificParams.ReadStr("Host", "127.0.0.1");
            set => SpecificParams.WriteStr("Host", value);
        }

        public int Port
        {
            get => SpecificParams.ReadInt("Port", 35555);
            set => SpecificParams.WriteInt("Port", value);
        }

        public override void UpdateModel(DeviceInfoModel model)
        {
            base.UpdateModel(model);
            // Reads a RegistratorInfoModel, which is the type the factory emits for recognition
            // servers as well.
            Host = (model as RegistratorInfoModel).HostName;
            Port = (model as RegistratorInfoModel).Port;
        }

        protected override int GetTypeForNestedDevice()
        {
            throw new NotImplementedException();
        }
    }
}
