/*
 * Builds the editable camera settings from a camera info record, turning the stored archive record
 * time into a TimeInterval through its seconds and wrapping each nested device record through the
 * device factory. The first nested device serves as the analytic license. AddAnalyticLicense
 * creates one only when none exists, and a nested device prepared through the override hook gets a
 * fixed name.
 */
using System.Linq;
using IntellectGuiHost.Config.Common;
using IntellectModels;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.Models
{
    public class CameraModel : DeviceModel
    {
        public bool IsActive { get; set; }
        public int Input { get; set; }
        public bool AlarmEnabled { get; set; }
        public bool AnalyticEnabled { get; set; }
        public bool SaveEventImage { get; set; }
        public bool CompressEventImage { get; set; }
        public int CompressImageQuality { get; set; }
        public TimeInterval ArchiveRecordTime { get; set; }

        public CameraModel(DeviceInfoModel model, IClientProxySdk clientSdk)
            : base(model, clientSdk)
        {
            // The model must be a CameraInfoModel: with any other type the cast gives null and the
            // next line throws.
            var cameraInfoModel = model as CameraInfoModel;
            Input = cameraInfoModel.Input;
            AlarmEnabled = cameraInfoModel.AlarmEnabled;
            AnalyticEnabled = cameraInfoModel.AnalyticEnabled;
            ArchiveRecordTime = TimeInterval.FromSecond(cameraInfoModel.ArchiveRecordTime);

            SaveEventImage = cameraInfoModel.SaveEventImage;
            CompressEventImage = cameraInfoModel.CompressEventImage;
            CompressImageQuality = cameraInfoModel.CompressImageQuality;

            // When Nested is null the comparison with a null count is false, so no nested devices
            // are added.
            for (var i = 0; i < cameraInfoModel.Nested?.Count; i++)
            {
                _nestedDeviceList.Add(DeviceModelFactory.Create(cameraInfoModel.Nested[i], clientSdk));
            }
        }

        public DeviceModel AnalyticLicense => _nestedDeviceList?.FirstOrDefault();

        protected override void PrepareNewNestedDeviceModel(DeviceModel deviceModel)
        {
            deviceModel.Name = "AnalyticLicenseObj";
        }

        public override InternalDevType GetInternalDevType()
        {
            return InternalDevType.Camera;
        }

        public override bool HasNestedDevice => false;
        protected override int GetTypeCodeForNestedDevice()
        {
            return DevTypeCode.Virtual1;
        }

        public void AddAnalyticLicense()
        {
            // Keeps at most one license added through this method; a second call leaves the nested
            // list unchanged.
            if (AnalyticLicense != null)
                return;

            AddNestedDevice(InternalDevType.AnalyticLicense, null);
        }
    }
}
