/*
 * Leaf license node under a camera that adds no fields; because GetTypeCodeForNestedDevice throws,
 * AddNestedDevice without a ready template throws NotImplementedException.
 */
using System;

using IntellectModels;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.Models
{
    /// <summary>
    /// Модель лицензии
    /// </summary>
    public class LicenseModel : DeviceModel
    {
        public LicenseModel(DeviceInfoModel info, IClientProxySdk sdk) : base(info, sdk)
        {
        }

        protected override int GetTypeCodeForNestedDevice()
        {
            throw new NotImplementedException();
        }

        public override InternalDevType GetInternalDevType()
        {
            return InternalDevType.License;
        }
    }
}
