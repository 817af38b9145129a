/*
 * Root of the configuration tree, holding drivers that nest the remaining levels.
 */
using System.Collections.Generic;

namespace IntellectModels.ConfigModels
{
    public class ConfigInfoModel
    {
        public List<DriverInfoModel> DriverInfoModels { get; set; }
    }
}
