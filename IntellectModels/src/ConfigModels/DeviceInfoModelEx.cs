/*
 * Walks the configuration tree generically by dispatching on a node's exact runtime type through
 * two lookup tables: one yields the node's children, the other its InternalDevType. Only
 * DriverInfoModel, RegistratorInfoModel, CameraInfoModel and LicenseInfoModel are keys, so a plain
 * DeviceInfoModel or any subclass of these matches neither table. A null model throws
 * NullReferenceException at GetType.
 */
using System;
using System.Collections.Generic;

namespace IntellectModels.ConfigModels
{
    public static class DeviceInfoModelEx
    {
        /// <summary>
        /// Returns the node's typed Nested list as a sequence, or null for an unregistered type;
        /// the list itself may also be null when never set, so callers must handle both cases.
        /// </summary>
        public static IEnumerable<DeviceInfoModel> GetNested(this DeviceInfoModel model)
        {
            Func<DeviceInfoModel, IEnumerable<DeviceInfoModel>> func;
            return NestedMap.TryGetValue(model.GetType(), out func) ? func(model) : null;
        }        

        /// <summary>
        /// Throws InvalidOperationException for an unregistered type. A RegistratorInfoModel maps
        /// to RecognizeServer when IsRecognizeServer is true, otherwise to Registrator.
        /// </summary>
        public static InternalDevType GetInternalType(this DeviceInfoModel model)
        {
            Func<DeviceInfoModel, InternalDevType> func;
            if (!DevTypesMap.TryGetValue(model.GetType(), out func))
            {
                throw new InvalidOperationException(string.Format("Невозможно получить тип для {0}", model));
            }

            return func(model);
        }

        private static readonly Dictionary<Type, Func<DeviceInfoModel, InternalDevType>> DevTypesMap =
            new Dictionary<Type, Func<DeviceInfoModel, InternalDevType>>
            {
                {typeof (DriverInfoModel), x => InternalDevType.Driver},
                {typeof (LicenseInfoModel), x => InternalDevType.AnalyticLicense},
                {
                    typeof (RegistratorInfoModel),
                    x => (x as RegistratorInfoModel).IsRecognizeServer ? InternalDevType.RecognizeServer : InternalDevType.Registrator
                },
                {typeof (CameraInfoModel), x => InternalDevType.Camera}
            };

        /// <summary>
        /// Keys must match DevTypesMap; a new node type has to be added to both tables.
        /// </summary>
        private static readonly Dictionary<Type, Func<DeviceInfoModel, IEnumerable<DeviceInfoModel>>> NestedMap =
            new Dictionary<Type, Func<DeviceInfoModel, IEnumerable<DeviceInfoModel>>>
            {
                {typeof (DriverInfoModel), info => (info as DriverInfoModel).Nested},
                {typeof (LicenseInfoModel), info => (info as LicenseInfoModel).Nested},
                {typeof (RegistratorInfoModel), info => (info as RegistratorInfoModel).Nested},
                {typeof (CameraInfoModel), info => (info as CameraInfoModel).Nested}
            };
    }
}
