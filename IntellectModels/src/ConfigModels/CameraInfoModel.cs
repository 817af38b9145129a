/*
 * Camera node of the configuration tree: adds an input number and recording, event-image and
 * analytic options with their defaults, and nests license entries below it.
 */
using System.Collections.Generic;

namespace IntellectModels.ConfigModels
{
    public class CameraInfoModel : DeviceInfoModel
    {
        public int Input { get; set; }
        public bool AlarmEnabled { get; set; } = true;
        public int ArchiveRecordTime { get; set; } = 10;
        public bool CompressEventImage { get; set; } = true;
        public int CompressImageQuality { get; set; } = 50;
		public bool AnalyticEnabled { get; set; } = false;
        public bool SaveEventImage { get; set; } = false;		
        public List<LicenseInfoModel> Nested { get; set; }
    }
}
