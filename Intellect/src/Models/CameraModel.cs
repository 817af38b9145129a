/*
 * Represents a camera in the device tree and keeps most of its settings in the core device's
 * specific parameters under fixed keys. Each setting is read with a default when its key is
 * absent. UpdateModel writes an edited CameraInfoModel back after the base class applies the
 * shared fields, and children added to a camera become hidden license devices.
 */
using Intellect.Common;
using Fors.Bastion.Com;
using IntellectModels;


using System;
using ESProm.Bastion.IKDv2;
using IntellectModels.ConfigModels;

namespace Intellect.Models
{
    public class CameraModel : DeviceModel
    {
        public CameraModel(IBSubDevice coreDevice, DeviceModel parent, IBCore2 core) : base(coreDevice, parent, core)
        {
            // Written on every construction, so a loaded camera's stored internal type is always
            // set to camera.
            InternalType = InternalDevType.Camera;
        }

        public bool IsActive { get; set; }

        public int Input
        {
            // The input number lives in the core device's address, not in the specific parameters.
            get => CoreDevice.Address;
            set => CoreDevice.Address = value;
        }

        public bool AlarmEnabled
        {
            // An absent key reads as enabled; CompressEventImage also defaults on, while
            // AnalyticEnabled and SaveEventImage default off.
            get => SpecificParams.ReadBool("AlarmEnabled", true);
            set => SpecificParams.WriteBool("AlarmEnabled", value);
        }

        public int ArchiveRecordTime
        {
            get => SpecificParams.ReadInt("ArchiveRecordTime", 10);
            set => SpecificParams.WriteInt("ArchiveRecordTime", value);

        }

        public bool AnalyticEnabled
        {
            get => SpecificParams.ReadBool("AnalyticEnabled", false);
            set => SpecificParams.WriteBool("AnalyticEnabled", value);
        }

        public bool SaveEventImage
        {
            get => SpecificParams.ReadBool("SaveEventImage", false);
            set => SpecificParams.WriteBool("SaveEventImage", value);
        }

        public bool CompressEventImage
        {
            get => SpecificParams.ReadBool("CompressEventImage", true);
            set => SpecificParams.WriteBool("CompressEventImage", value);
        }

        public int CompressImageQuality
        {
            get => SpecificParams.ReadInt("CompressImageQuality", 50);
            set => SpecificParams.WriteInt("CompressImageQuality", value);
        }

        public override void UpdateModel(DeviceInfoModel model)
        {
            base.UpdateModel(model);
            var camModel = model as CameraInfoModel;
            AlarmEnabled = camModel.AlarmEnabled;
            Input = camModel.Input;
            ArchiveRecordTime = camModel.ArchiveRecordTime;
            AnalyticEnabled = camModel.AnalyticEnabled;
            SaveEventImage = camModel.SaveEventImage;
            CompressEventImage = camModel.CompressEventImage;
            CompressImageQuality = camModel.CompressImageQuality;
        }

        protected override void PrepareNewNestedCoreDevice(IBSubDevice newCoreDevice, DeviceInfoModel model)
        {
            try
            {
                // The base method is skipped, so the new license child gets its internal type from
                // the LicenseModel constructor instead.
                newCoreDevice.Name = model.Name;
                newCoreDevice.Visible = false;
            }
            catch (Exception e)
            {

                // Errors are logged and swallowed, so AddNestedDevice still goes on to wrap the
                // new core device.
                Utils.SendDebugMessage($"{e.Message}\n{e.StackTrace}\n{e.InnerException}");
            }
            
        }

        public override uint GetLicenseId()
        {
            return DriverConst.CamLicenseId;
        }

        protected override int GetTypeForNestedDevice()
        {
            return (int) DevType.License;
        }
    }
}
