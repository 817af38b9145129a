/*
 * Converts the live DeviceModel tree into DeviceInfoModel snapshots. Each supported model type has
 * a builder that copies its identity, flags, license state and type-specific settings, then
 * recurses into its nested devices through Create. The result keeps the tree's shape: driver, then
 * registrators or recognition servers, then cameras, then licenses. The UpdateModel overrides read
 * that same shape back when edits are applied.
 */
using Intellect.Common;
using IntellectModels;


using System;
using System.Collections.Generic;
using System.Linq;
using IntellectModels.ConfigModels;

namespace Intellect.Models
{
    /// <summary>
    /// Holds no state of its own; all conversion goes through the static map and Create.
    /// </summary>
    public class DeviceInfoFactory
    {
        /// <summary>
        /// Keyed by exact runtime type. Nested results are cast to the info type each level
        /// expects, so a driver's children must yield RegistratorInfoModel. Both RegistratorModel
        /// and RecognizeServerModel do, told apart by the IsRecognizeServer flag, and the
        /// recognition server builder fills only host and port among the connection fields.
        /// IsLicensed is queried from the core for every node, and IsSelected and IsExpanded carry
        /// the UI tree state across.
        /// </summary>
        private static readonly Dictionary<Type, Func<DeviceModel, DeviceInfoModel>> CreationMap =
                     new Dictionary<Type, Func<DeviceModel, DeviceInfoModel>>
            {
                        {
                                        typeof(DriverModel),(device) => new DriverInfoModel
                                        {
                                                    Name = device.Name,
                                                    Sdn = device.SDN,
                                                    DevType = device.CoreDevice.DevType,
                                                    Settings = (device as DriverModel).DrvSettings,
                                                    ScreenSettings = (device as DriverModel).ScreenSettings,
                                                    IsActive = device.IsActive,
                                                    IsLicensed = device.CheckDeviceLicense(),
                                                    IsSelected = device.IsSelected,
                                                    IsExpanded = device.IsExpanded,
                                                     
                                                    Nested = device.NestedDeviceList.Select(x => (RegistratorInfoModel)Create(x)).ToList()
                    }
                },
                {
                    typeof(RegistratorModel),(device) => new RegistratorInfoModel
                    {
                        Name = device.Name,
                        Sdn = device.SDN,
                        IsActive = device.IsActive,
                        DevType = device.CoreDevice.DevType,
                        HostName = (device as RegistratorModel).Host,
                        Login = (device as RegistratorModel).Login,
                        Password = (device as RegistratorModel).Password,
                        Port = (device as RegistratorModel).Port,
                        IsLicensed = device.CheckDeviceLicense(),
                        RtspPort = (device as RegistratorModel).RtspPort,
                        HttpServerPort = (device as RegistratorModel).HttpServerPort,
                        HttpScriptPort = (device as RegistratorModel).HttpScriptPort,
                        IsSelected = device.IsSelected,
                        IsExpanded = device.IsExpanded,
                        IsRecognizeServer = false,
                        Nested = device.NestedDeviceList.Select(x => (CameraInfoModel)Create(x)).ToList()
                    }
                },{
                    typeof(CameraModel),(device) => new CameraInfoModel
                    {
                        Name = device.Name,
                        Sdn = device.SDN,
                        IsActive = device.IsActive,
                        Input = (device as CameraModel).Input,
                        DevType = device.CoreDevice.DevType,
                        AlarmEnabled = (device as CameraModel).AlarmEnabled,
                        AnalyticEnabled = (device as CameraModel).AnalyticEnabled,
                        CompressEventImage = (device as CameraModel).CompressEventImage,
                        SaveEventImage = (device as CameraModel).SaveEventImage,
                        CompressImageQuality = (device as CameraModel).CompressImageQuality,
                        IsLicensed = device.CheckDeviceLicense(),
                        IsSelected = device.IsSelected,
                        IsExpanded = device.IsExpanded,
                        ArchiveRecordTime = (device as CameraModel).ArchiveRecordTime,
                        Nested = device.NestedDeviceList.Select(x => (LicenseInfoModel)Create(x)).ToList()

                    }
                },{
                    typeof(LicenseModel),(device) => new LicenseInfoModel
                    {
                        Name = device.Name,
                        Sdn = device.SDN,
                        IsActive = device.IsActive,
                        DevType = device.CoreDevice.DevType,
                        IsLicensed = device.CheckDeviceLicense(),
                        IsSelected = device.IsSelected,
                        IsExpanded = device.IsExpanded,
                        Nested = device.NestedDeviceList.Select(Create).ToList()
                    }
                },
                {
                    typeof(RecognizeServerModel),(device) => new RegistratorInfoModel
                    {
                        Name = device.Name,
                        Sdn = device.SDN,
                        IsActive = device.IsActive,
                        DevType = device.CoreDevice.DevType,
                        HostName = (device as RecognizeServerModel).Host,
                        IsLicensed = device.CheckDeviceLicense(),
                        IsSelected = device.IsSelected,
                        IsExpanded = device.IsExpanded,
                        IsRecognizeServer = true,
                        Port = (device as RecognizeServerModel).Port,
                        Nested = device.NestedDeviceList.Select(x => (CameraInfoModel)Create(x)).ToList()
                    }
                }
            };

        /// <summary>
        /// Entry point for one node and, through the builders, for its whole subtree; passing the
        /// driver yields the complete tree in one call.
        /// </summary>
        public static DeviceInfoModel Create(DeviceModel deviceModel)
        {

            // GetType gives the concrete class, so a type absent from the map, including a
            // subclass of a listed one, yields null instead of an info model. For example, a
            // CameraModel hits the camera builder, which in turn calls Create on each license
            // child.
            return CreationMap.TryGetValue(deviceModel.GetType(), out var creation)
                ? creation(deviceModel)
                : null;
        }
    }
}
