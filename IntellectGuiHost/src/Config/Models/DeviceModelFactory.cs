/*
 * Builds the DeviceModel subclass that matches an info model, the reverse of
 * DeviceInfoFactory.Create. Lookup is by exact runtime type, so a subclass of a listed info type
 * is not matched and Create returns null for it.
 */
using System;
using System.Collections.Generic;

using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.Models
{
    public static class DeviceModelFactory
    {
        /// <summary>
        /// RegistratorInfoModel serves two kinds, and its IsRecognizeServer flag picks the model.
        /// </summary>
        private static readonly Dictionary<Type, Func<DeviceInfoModel, IClientProxySdk, DeviceModel>> CreationMap =
            new Dictionary<Type, Func<DeviceInfoModel, IClientProxySdk, DeviceModel>>
            {
                {typeof(DriverInfoModel), (info, sdk) => new DriverModel(info, sdk)},
                {typeof(LicenseInfoModel), (info, sdk) => new LicenseModel(info, sdk)},
                {
                    typeof(RegistratorInfoModel), (info, sdk) =>
                        (info as RegistratorInfoModel).IsRecognizeServer
                            ? (DeviceModel)new RecognizeServerModel(info, sdk)
                            : new DvrModel(info, sdk)
                },
                {typeof(CameraInfoModel), (info, sdk) => new CameraModel(info, sdk)}
            };

        public static DeviceModel Create(DeviceInfoModel model, IClientProxySdk sdk)
        {
            if (CreationMap.TryGetValue(model.GetType(), out var creationDelegate))
            {
                return creationDelegate(model, sdk);
            }

            return null;
        }
    }
}
