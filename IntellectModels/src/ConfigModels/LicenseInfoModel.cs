/*
 * License node whose Nested list holds DeviceInfoModel items of any kind.
 */
using System.Collections.Generic;

namespace IntellectModels.ConfigModels
{
    public class LicenseInfoModel : DeviceInfoModel
    {
        public List<DeviceInfoModel> Nested { get; set; }
    }
}
