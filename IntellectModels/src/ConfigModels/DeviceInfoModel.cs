/*
 * Base fields shared by every configuration node; a new node starts inactive, unselected and
 * collapsed, but with IsLicensed already true.
 */
namespace IntellectModels.ConfigModels
{
    public class DeviceInfoModel
    {
        public int DevType { get; set; }
        public int Sdn { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public bool IsSelected { get; set; }
        public bool IsExpanded { get; set; }
        public bool IsLicensed { get; set; } = true;
    }
}
