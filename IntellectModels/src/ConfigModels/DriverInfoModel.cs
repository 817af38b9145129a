/*
 * Driver node that nests registrators and carries driver and screen settings; DriverSettings holds
 * a close timeout defaulting to 3 and a debug-message flag.
 */
using System.Collections.Generic;

namespace IntellectModels.ConfigModels
{
    public class DriverInfoModel : DeviceInfoModel
    {        
        public DriverSettings Settings { get; set; }   
        public PolyscreenSettings ScreenSettings { get; set; }     
        public List<RegistratorInfoModel> Nested { get; set; }
    }

    public class DriverSettings
    {
        public int AlertMonitorCloseTimeout { get; set; } = 3;
        public bool EnabledDebugMsg { get; set; }
    }
}
