/*
 * Base class for every device node in the configuration tree: it copies the common fields from an
 * info model, holds the SDK proxy and owns the list of child devices. Adding a child follows a
 * fixed order: take or build a template, turn it into a model, let the subclass fill defaults,
 * then append. Subclasses supply the nested type code and their own kind through the abstract
 * members.
 */
using System.Collections.Generic;
using System.Linq;

using IntellectModels;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.Models
{
    public abstract class DeviceModel
    {
        public IClientProxySdk Sdk { get; }

        public bool Connected { get; set; } = true;

        public bool IsDeviceLicensed { get; set; } = true;

        protected DeviceModel(DeviceInfoModel info, IClientProxySdk sdk)
        {
            Sdk = sdk;

            DevType = info.DevType;
            Sdn = info.Sdn;
            Name = info.Name;
            IsActive = info.IsActive;
            IsDeviceLicensed = info.IsLicensed;
            IsSelected = info.IsSelected;
            IsExpanded = info.IsExpanded;

            _nestedDeviceList = new List<DeviceModel>();
        }

        protected virtual void Initialize()
        {
        }

        public int Sdn { get; set; }

        public string Name { get; set; }

        protected List<DeviceModel> _nestedDeviceList;

        /// <summary>
        /// Falls back to an empty sequence, so callers can enumerate even if a subclass has left
        /// the list null.
        /// </summary>
        public IEnumerable<DeviceModel> NestedDeviceList => _nestedDeviceList ?? Enumerable.Empty<DeviceModel>();

        /// <summary>
        /// The hook runs before the new device is appended, so the name and input searches in
        /// subclasses compare only against existing siblings and never against the new device
        /// itself.
        /// </summary>
        public DeviceModel AddNestedDevice(InternalDevType nestedDevType, DeviceInfoModel nestedCoreDevice = null)
        {
            if (nestedCoreDevice == null)
            {
                nestedCoreDevice = DeviceInfoFactory.Create(GetTypeCodeForNestedDevice(), nestedDevType);
            }

            DeviceModel deviceModel = DeviceModelFactory.Create(nestedCoreDevice, Sdk);
            PrepareNewNestedDeviceModel(deviceModel);

            (_nestedDeviceList ?? (_nestedDeviceList = new List<DeviceModel>())).Add(deviceModel);
            return deviceModel;
        }

        /// <summary>
        /// List.Remove drops only the first matching entry, and a device that is not in the list is
        /// ignored.
        /// </summary>
        public void RemoveNestedDevice(DeviceModel device)
        {
            _nestedDeviceList.Remove(device);
        }

        protected virtual void PrepareNewNestedDeviceModel(DeviceModel deviceModel)
        {
        }

        protected abstract int GetTypeCodeForNestedDevice();

        public virtual bool HasNestedDevice => _nestedDeviceList != null && _nestedDeviceList.Count != 0;

        public abstract InternalDevType GetInternalDevType();
        public bool IsActive { get; set; }
        public int DevType { get; set; }
        public bool IsSelected { get; set; }
        public bool IsExpanded { get; set; }
    }
}
