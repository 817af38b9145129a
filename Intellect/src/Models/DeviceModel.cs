/*
 * Base of the device tree that wraps core device objects. Create picks the model class from a core
 * device's type, and each constructor recursively wraps that device's children, so building the
 * root builds the whole tree. Settings live in the core device's specific parameters, while
 * selection and expansion are kept only in memory. AddNestedDevice creates a core child of the
 * type the subclass names, prepares it and then wraps it with Create.
 */
namespace Intellect.Models
{
    using Fors.Bastion.Com;
    using IntellectModels;
    using IntellectModels.ConfigModels;
    using System;
    using System.Collections.Generic;
    using ESProm.Bastion.IKDv2;
    using ESProm.Bastion.IKDv2.Devices;

    public abstract class DeviceModel
    {
        private static readonly int MaxNameLength = 255;
        /// <summary>
        /// Stays null until a child exists; NestedDeviceList and HasNestedDevice both treat null as
        /// empty.
        /// </summary>
        private List<DeviceModel> _nesteDeviceList;
        private IBCore2 _core;
        protected abstract int GetTypeForNestedDevice();

        public static DeviceModel Create(IBSubDevice coreDevice, DeviceModel parent, IBCore2 core)
        {

            switch ((DevType) coreDevice.DevType)
            {
                case DevType.Driver:
                    return new DriverModel(coreDevice, parent, core);
                case DevType.Registrator:
                {
                    // Registrators and recognition servers share one core type; the stored
                    // InternalType parameter decides which model wraps it.
                    if (!coreDevice.IsRecognizeServer())
                    {
                        
                        return new RegistratorModel(coreDevice, parent, core);
                    }
                    else
                    {
                        return new RecognizeServerModel(coreDevice, parent, core);
                    }
                   
                }
                    
                case DevType.Camera:
                    return new CameraModel(coreDevice, parent, core);
                case DevType.License:
                    return new LicenseModel(coreDevice, parent, core);
                default:
                    // Unknown types yield null, and the constructor still adds that null to the
                    // nested list.
                    return null;
            }


        }

        protected IBSpecificParams SpecificParams => (IBSpecificParams)CoreDevice?.SpecificParams;

        public bool Connected { get; set; } = true;

        protected DeviceModel(IBSubDevice coreDevice, DeviceModel parent, IBCore2 core)
        {
            Parent = parent;
            _core = core;
            CoreDevice = coreDevice;

            // Needs the IBSubDevice2 interface to enumerate children; the list is built only when
            // at least one child exists.
            Int32 count = ((IBSubDevice2)coreDevice).InternalChildrenList.Count;

            if (count > 0)
            {
                _nesteDeviceList = new List<DeviceModel>();
                for (int i = 0; i < count; i++)
                {
                    _nesteDeviceList.Add(Create((IBSubDevice)((IBSubDevice2)coreDevice).InternalChildrenList[i], this, _core));
                }
            }
        }

        protected virtual void Initialize()
        {
        }

        public IBSubDevice CoreDevice { get; }

        public int SDN => CoreDevice.SDN;

        public DeviceModel Parent { get; }

        public string Name
        {
            get => CoreDevice?.Name;
            // A 300-character name is stored as its first 255 characters; null passes through
            // unchanged.
            set => CoreDevice.Name = value?.Length > MaxNameLength ? value.Substring(0, MaxNameLength) : value;
        }

        public bool IsActive
        {
            get => CoreDevice.IsActive;
            set => CoreDevice.IsActive = value;
        }

        public bool IsSelected { get; set; }

        public bool IsExpanded { get; set; }

        public List<DeviceModel> NestedDeviceList
        {
            // With no children this returns a new empty list on each call, so items added to it
            // are not kept; AddNestedDevice creates the backing list instead.
            get { return _nesteDeviceList ?? new List<DeviceModel>(); }
        }

        public void RemoveNestedDevice(DeviceModel device)
        {
            if (_nesteDeviceList.Remove(device))
            {
                CoreDevice.RemoveChild(device.CoreDevice);
            }
        }

        public DeviceModel AddNestedDevice(DeviceInfoModel model)
        {

            var newCoreDevice = CoreDevice.AddChild(GetTypeForNestedDevice(), true);
            // Must run before Create, because the base version stores the internal type taken from
            // the info model, and that value lets Create tell a recognition server from a
            // registrator. The wrapping constructor then rewrites the type to its own value.
            PrepareNewNestedCoreDevice(newCoreDevice, model);
            var deviceModel = Create(newCoreDevice, this,_core);
            PrepareNewNestedDeviceModel(deviceModel, model);
            (_nesteDeviceList ?? (_nesteDeviceList = new List<DeviceModel>())).Add(deviceModel);
            return deviceModel;
        }

        protected virtual void PrepareNewNestedCoreDevice(IBSubDevice device, DeviceInfoModel model)
        {
            device.SetInternaType(DeviceInfoModelEx.GetInternalType(model));
        }

        protected virtual void PrepareNewNestedDeviceModel(DeviceModel deviceModel, DeviceInfoModel model)
        {
        }

        public virtual void UpdateModel(DeviceInfoModel model)
        {
            IsActive = model.IsActive;
            Name = model.Name;
            IsExpanded = model.IsExpanded;
            IsSelected = model.IsSelected;
        }

        public virtual uint GetLicenseId()
        {
            return 0;
        }

        public bool HasNestedDevice => _nesteDeviceList != null && _nesteDeviceList.Count != 0;

        public InternalDevType InternalType
        {
            get
            {
                // Shares the InternalType key with IBSubDeviceEx, so the value read here is the
                // one Create checks; an absent key reads as 0.
                return (InternalDevType)SpecificParams.ReadInt("InternalType", 0);
            }
            set => SpecificParams.WriteInt("InternalType", (int) value);
        }

        /// <summary>
        ///     Need to apply this flag to device if we made some changes
        /// </summary>
        public void SetChangegFlag()
        {
            // A new GUID on each call guarantees that the stored value differs from the previous
            // one.
            SpecificParams.WriteStr("ChangeFlag", Guid.NewGuid().ToString());
        }

        public bool CheckDeviceLicense()
        {
            // Looks the device up by SDN in the core's device manager; if the core is null, as
            // after Dispose, or the manager or device is missing, the result is true.
            return ((IBCore)_core)?.DeviceManager?.GetSubDeviceBySdn(SDN)?.IsLicensing ?? true;
        }

        public virtual void Dispose()
        {
            // Children dispose their own subtrees before this node drops its core; null children
            // left by Create are skipped.
            NestedDeviceList?.ForEach(x => x?.Dispose());
            _core = null;
        }
    }

    static class IBSubDeviceEx
    {
        public static bool IsRecognizeServer(this IBSubDevice device)
        {
            var specificParams = (IBSpecificParams) device?.SpecificParams;
            return specificParams != null && specificParams.ReadInt("InternalType", 0) == (int)InternalDevType.RecognizeServer;
        }

        public static void SetInternaType(this  IBSubDevice device, InternalDevType devType)
        {
            ((IBSpecificParams) device.SpecificParams).WriteInt("InternalType", (int)devType);
        }
    }

  
}
