/*
 * Converts the live device model tree back into the info models it was built from, and also
 * creates blank info models for new devices. The first Create switches on GetInternalDevType and
 * copies the shared fields plus the fields of that kind. It then calls itself on each nested
 * device, so a whole driver, registrator, camera and license tree is converted in one call. The
 * second Create supplies the template that DeviceModel.AddNestedDevice uses when none is passed,
 * and DeviceModelFactory.Create turns either result back into a DeviceModel.
 */
using System;
using System.Linq;
using IntellectModels;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.Models
{
    public class DeviceInfoFactory
    {
        /// <summary>
        /// Relies on GetInternalDevType matching the concrete class, because the as-casts below are
        /// dereferenced directly; a device reporting DVR that is not a DvrModel fails with
        /// NullReferenceException. Any kind without a case reaches the default branch and throws
        /// NotImplementedException naming DevType.
        /// </summary>
        public static DeviceInfoModel Create(DeviceModel device)
        {
            switch (device.GetInternalDevType())
            {
                case InternalDevType.License:
                    // License children are collected as plain DeviceInfoModel, while the other
                    // branches cast each converted child to the one info type their parent
                    // expects.
                    return new LicenseInfoModel
                    {
                        Name = device.Name,
                        Sdn = device.Sdn,
                        DevType = device.DevType,
                        IsActive = device.IsActive,
                        IsLicensed = device.IsDeviceLicensed,
                        IsSelected = device.IsSelected,
                        IsExpanded = device.IsExpanded,
                        Nested = device.NestedDeviceList.Select(Create).ToList()
                    };

                case InternalDevType.Driver:
                    // Each child is cast to RegistratorInfoModel, which covers both recorders and
                    // recognize servers; a child of any other kind throws InvalidCastException.
                    return new DriverInfoModel
                    {
                        Name = device.Name,
                        Sdn = device.Sdn,
                        DevType = device.DevType,
                        IsActive = device.IsActive,
                        Settings = (device as DriverModel).DrvSettings,
                        ScreenSettings = (device as DriverModel).ScreenSettings,
                        IsLicensed = device.IsDeviceLicensed,
                        IsSelected = device.IsSelected,
                        IsExpanded = device.IsExpanded,
                        Nested = device.NestedDeviceList.Select(x => (RegistratorInfoModel) Create(x)).ToList()
                    };
                case InternalDevType.DVR:
                    // Recorders and recognize servers both become RegistratorInfoModel, and
                    // IsRecognizeServer is the only thing DeviceModelFactory uses to tell them
                    // apart when rebuilding, so it must be false here and true in the
                    // RecognizeServer branch.
                    return new RegistratorInfoModel
                    {
                        Name = device.Name,
                        Sdn = device.Sdn,
                        IsActive = device.IsActive,
                        DevType = device.DevType,
                        HostName = (device as DvrModel).Host,
                        Port = (device as DvrModel).Port,
                        Password = (device as DvrModel).Password,
                        Login = (device as DvrModel).Login,
                        RtspPort = (device as DvrModel).RtspPort,
                        HttpServerPort = (device as DvrModel).HttpServerPort,
                        HttpScriptPort = (device as DvrModel).HttpScriptPort,
                        IsLicensed = device.IsDeviceLicensed,
                        IsSelected = device.IsSelected,
                        IsExpanded = device.IsExpanded,
                        IsRecognizeServer = false,
                        Nested = device.NestedDeviceList.Select(x => (CameraInfoModel) Create(x)).ToList()
                    };

                case InternalDevType.Camera:
                    // ArchiveRecordTime is stored as seconds, so a 5-minute interval becomes 300;
                    // TimeInterval.FromSecond(300) gives back 5 minutes.
                    return new CameraInfoModel
                    {
                        Name = device.Name,
                        Sdn = device.Sdn,
                        IsActive = device.IsActive,
                        DevType = device.DevType,
                        Input = (device as CameraModel).Input,
                        AlarmEnabled = (device as CameraModel).AlarmEnabled,
                        AnalyticEnabled = (device as CameraModel).AnalyticEnabled,
                        SaveEventImage = (device as CameraModel).SaveEventImage,
                        CompressEventImage = (device as CameraModel).CompressEventImage,
                        CompressImageQuality = (device as CameraModel).CompressImageQuality,
                        IsLicensed = device.IsDeviceLicensed,
                        IsSelected = device.IsSelected,
                        IsExpanded = device.IsExpanded,
                        ArchiveRecordTime = (device as CameraModel).ArchiveRecordTime.ToSecond(),
                        Nested = device.NestedDeviceList.Select(x => (LicenseInfoModel) Create(x)).ToList()
                    };

                case InternalDevType.RecognizeServer:
                    // Only host and port are carried; the login, password and extra ports of the
                    // shared info type keep their defaults.
                    return new RegistratorInfoModel
                    {
                        Name = device.Name,
                        Sdn = device.Sdn,
                        IsActive = device.IsActive,
                        DevType = device.DevType,
                        HostName = (device as RecognizeServerModel).Host,
                        Port = (device as RecognizeServerModel).Port,
                        IsLicensed = device.IsDeviceLicensed,
                        IsSelected = device.IsSelected,
                        IsExpanded = device.IsExpanded,
                        IsRecognizeServer = true,
                        Nested = device.NestedDeviceList.Select(x => (CameraInfoModel) Create(x)).ToList()
                    };

                default:
                    throw new NotImplementedException($"Не поддерживаемый тип {device.DevType}");
            }
        }

        /// <summary>
        /// Builds an empty template that holds only the type code and, for registrators, the
        /// recognize-server flag. Names, addresses and inputs are filled in later by the parent's
        /// PrepareNewNestedDeviceModel.
        /// </summary>
        public static DeviceInfoModel Create(int devTypeCode, InternalDevType nestedDevType)
        {
            switch (nestedDevType)
            {
                case InternalDevType.License:
                    return new LicenseInfoModel {DevType = devTypeCode};

                case InternalDevType.Driver:
                    return new DriverInfoModel {DevType = devTypeCode};

                case InternalDevType.DVR:
                    return new RegistratorInfoModel {DevType = devTypeCode, IsRecognizeServer = false};

                case InternalDevType.Camera:
                    return new CameraInfoModel {DevType = devTypeCode};

                case InternalDevType.RecognizeServer:
                    return new RegistratorInfoModel {DevType = devTypeCode, IsRecognizeServer = true};

                default:
                    throw new NotImplementedException($"Не поддерживаемый тип {nestedDevType} код {devTypeCode}");
            }
        }
    }
}
