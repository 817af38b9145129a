/*
 * License node, the child type that cameras create; it marks its stored internal type as license
 * and reports the analytic license id.
 */
namespace Intellect.Models
{
    using Common;
    using System;
    using ESProm.Bastion.IKDv2;
    using Fors.Bastion.Com;
    using IntellectModels;

    internal class LicenseModel : DeviceModel
    {
        public LicenseModel(IBSubDevice coreDevice, DeviceModel parent, IBCore2 core) : base(coreDevice, parent, core)
        {
            this.InternalType = InternalDevType.License;
        }

        protected override int GetTypeForNestedDevice()
        {
            throw new NotImplementedException();
        }

        public override uint GetLicenseId()
        {
            return DriverConst.AnalyticLicenseId;
        }
    }
}
