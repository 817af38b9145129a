/*
 * Wraps a DeviceModel as a node in a bindable device tree. Scalar properties read and write
 * straight through to the model and raise change notifications. The constructor builds a child
 * view model for each nested model through DeviceViewModelFactory. Child PropertyChanged events
 * are filtered by ValidateEmptyPropertyChanged and re-raised with an empty name, so a change deep
 * in the tree can refresh bindings on its ancestors. Adding and removing nested devices keeps the
 * view-model list, the model's nested list, event subscriptions and selection in step, and
 * subclasses adjust this through the virtual hooks.
 */
using IntellectGuiHost.Config.Common;
using IntellectGuiHost.Config.Icons;
using IntellectGuiHost.Config.Models;
using IntellectModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace IntellectGuiHost.Config.ViewModels
{
    public abstract class DeviceViewModel : BaseViewModelWithValidation
    {
        #region private elements

        private RelayCommand _addNestedDeviceCommand;

        private RelayCommand _removeDeviceCommand;

        private NestedDeviceTypeViewModel _selectedNestedDevType = null;

        /// <summary>
        /// Starts true and changes only through IsAvalyticLicensed; unlike the other flags it is
        /// not stored in DeviceModel.
        /// </summary>
        private bool _isAnalyticLicensed = true;

        #endregion

        #region constructors

        protected DeviceViewModel(DeviceModel deviceModel, DeviceViewModel parent, ConfigViewModel root)
        {
            DeviceModel = deviceModel;
            Parent = parent;
            Root = root;

            if (deviceModel.HasNestedDevice)
            {
                // Each nested model becomes a child with this node as parent and the same root,
                // ordered by name for display; Select and OrderBy leave the model's own nested
                // list order as it was.
                NestedDeviceList = new ObservableCollection<DeviceViewModel>(deviceModel.NestedDeviceList.Select(x => DeviceViewModelFactory.Create(x, this, root)).OrderBy(x => x?.Name));
                foreach (DeviceViewModel deviceViewModel in NestedDeviceList)
                {
                    // These subscriptions let child changes bubble up through
                    // RaiseEmptyPropertyChanged; RemoveDevice and RemoveNestedDevice unsubscribe
                    // again when children leave.
                    deviceViewModel.PropertyChanged += RaiseEmptyPropertyChanged;
                }
            }
            else
            {
                NestedDeviceList = new ObservableCollection<DeviceViewModel>();
            }

            NestedDeviceList.CollectionChanged += RaiseEmptyPropertyChanged;
            NestedDeviceTypeList = new ObservableCollection<NestedDeviceTypeViewModel>();
        }

        #endregion

        #region public properties

        public string Name
        {
            get => DeviceModel.Name;

            set
            {
                // The ordinal comparison counts a change of letter case as a real change that is
                // written to the model and notified.
                if (string.Equals(Name, value, StringComparison.Ordinal))
                    return;
                DeviceModel.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public bool IsActive
        {
            get => DeviceModel.IsActive;

            set
            {
                // Unlike the other setters there is no equality check, so assigning the current
                // value still calls OnActiveStateChanged and raises the notification.
                DeviceModel.IsActive = value;
                OnActiveStateChanged(value);
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public bool Connected
        {
            get => DeviceModel.Connected;
            set
            {
                DeviceModel.Connected = value;
                OnPropertyChanged(nameof(Connected));
            }
        }

        public virtual bool IsDeviceLicensed
        {
            get => DeviceModel.IsDeviceLicensed;
            set
            {
                if (DeviceModel.IsDeviceLicensed == value)
                    return;
                DeviceModel.IsDeviceLicensed = value;
                OnPropertyChanged(nameof(IsDeviceLicensed));
            }
        }
        public virtual bool IsAvalyticLicensed
        {
            get => _isAnalyticLicensed;
            set
            {
                _isAnalyticLicensed = value;
                OnPropertyChanged(nameof(IsAvalyticLicensed));
            }
        }

        /// <summary>
        /// Licence states are shown only after the root has checked them.
        /// </summary>
        public bool CanLicenseView => Root?.CanLicenseView == true;

        public NestedDeviceTypeViewModel SelectedNestedDeviceType
        {
            // Lazily falls back to the first offered nested type; while NestedDeviceTypeList is
            // empty the field stays null and the fallback is retried on every read.
            get => _selectedNestedDevType ?? (_selectedNestedDevType = NestedDeviceTypeList?.FirstOrDefault());
            set
            {
                if (ReferenceEquals(_selectedNestedDevType, value))
                    return;
                _selectedNestedDevType = value;
                OnPropertyChanged(nameof(SelectedNestedDeviceType));
            }
        }

        protected virtual void OnActiveStateChanged(bool isActive)
        {
        }

        public DevType BastionDevType => (DevType)DeviceModel.DevType;

        public InternalDevType Type => DeviceModel.GetInternalDevType();

        public ObservableCollection<DeviceViewModel> NestedDeviceList { get; private set; }

        public ObservableCollection<NestedDeviceTypeViewModel> NestedDeviceTypeList { get; private set; }

        public DeviceViewModel Parent { get; private set; }

        public ConfigViewModel Root { get; private set; }

        public DeviceModel DeviceModel { get; private set; }

        /// <summary>
        /// Both commands are built once on first access and cached; their can-execute checks call
        /// the virtual CanAddNestedDevice and CanRemoveDevice, so subclasses decide when each is
        /// available, and removal is off by default.
        /// </summary>
        public ICommand AddNestedDeviceCommand => _addNestedDeviceCommand ?? (_addNestedDeviceCommand = new RelayCommand(AddNestedDevice, CanAddNestedDevice));

        public ICommand RemoveDeviceCommand => _removeDeviceCommand ?? (_removeDeviceCommand = new RelayCommand(Remove, CanRemoveDevice));

        public bool IsSelected
        {
            get => DeviceModel.IsSelected;
            set
            {
                DeviceModel.IsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsExpanded
        {
            get => DeviceModel.IsExpanded;
            set
            {
                if (value == DeviceModel.IsExpanded)
                    return;
                DeviceModel.IsExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Only PropertyChangedEventArgs are handled; any other event args return at once. A change
        /// that passes the filter is raised again with an empty name, which WPF bindings treat as
        /// all properties changed, and this node's parent then applies the same filter.
        /// </summary>
        protected void RaiseEmptyPropertyChanged(object sender, EventArgs args)
        {
            if (!(args is PropertyChangedEventArgs propargs))
            {
                return;
            }

            if (ValidateEmptyPropertyChanged(sender, propargs))
            {
                RaisePropertyChanged(string.Empty);
            }
        }

        public virtual void Initialize()
        {
        }

        /// <summary>
        /// The default of true means a change sent by this device is not re-raised by its parent;
        /// DriverViewModel returns false so its changes can pass.
        /// </summary>
        public virtual bool CheckEmptyPropertyChanged(PropertyChangedEventArgs args)
        {
            return true;
        }

        /// <summary>
        /// Returns false, suppressing the re-raise, when the name is one of the listed UI or
        /// licence states, or when the sender is a device whose CheckEmptyPropertyChanged returns
        /// true. Example: a child raising IsSelected is dropped by the name list, while screen
        /// settings raising another name are not a DeviceViewModel and so pass.
        /// </summary>
        protected bool ValidateEmptyPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if ((args != null && args.PropertyName != null &&
                (args.PropertyName.Equals("IsSelected") || args.PropertyName.Equals("HasErrors") || 
                args.PropertyName.Equals("IsExpanded") || args.PropertyName.Equals("Connected") || 
                args.PropertyName.Equals("IsDeviceLicensed") || args.PropertyName.Equals("IsAvalyticLicensed") || 
                args.PropertyName.Equals("SelectedNestedDeviceType"))) || 
                (sender is DeviceViewModel deviceViewModel && 
                deviceViewModel.CheckEmptyPropertyChanged(args)))
            {
                return false;
            }
            return true;
        }

        protected virtual bool CanAddNestedDevice() => true;

        public bool CanAddDevice => CanAddNestedDevice();

        /// <summary>
        /// Asks the model to create a nested model of the selected type, wraps it through the
        /// public overload, then notifies bindings of NestedDeviceList.
        /// </summary>
        private void AddNestedDevice()
        {
            DeviceModel nestedDeviceModel = DeviceModel.AddNestedDevice(SelectedNestedDeviceType.Type, null);

            AddNestedDevice(nestedDeviceModel);

            RaisePropertyChanged(nameof(NestedDeviceList));
        }

        public void AddNestedDevice(DeviceModel nestedDeviceModel)
        {
            var deviceViewModel = DeviceViewModelFactory.Create(nestedDeviceModel, this, Root);

            // The hook runs before the child joins NestedDeviceList and is subscribed; the child's
            // Parent is this node, so the last line selects this node.
            PrepareNewNestedDevice(deviceViewModel);
            NestedDeviceList.Add(deviceViewModel);
            deviceViewModel.PropertyChanged += RaiseEmptyPropertyChanged;
            deviceViewModel.Parent.IsSelected = true;
        }

        protected virtual void PrepareNewNestedDevice(DeviceViewModel deviceViewModel)
        {
        }

        protected virtual bool CanRemoveDevice() => false;

        private void Remove()
        {
            RemoveDevice();
        }

        protected virtual bool RemoveDevice()
        {
            try
            {
                // Nothing happens unless the user answers Yes in the confirmation box; every other
                // path returns false, including any exception caught below.
                if (MessageBox.Show("Действительно удалить?", DriverConst.DriverName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None, MessageBoxOptions.ServiceNotification) == MessageBoxResult.Yes)
                {
                    if (NestedDeviceList.Count > 0)
                    {
                        // The children are copied before the list is cleared so that each can
                        // still be removed from the model and unsubscribed after it leaves the
                        // list.
                        List<DeviceViewModel> devToDel = new List<DeviceViewModel>(NestedDeviceList);
                        NestedDeviceList.Clear();
                        foreach (DeviceViewModel deviceViewModel in devToDel)
                        {
                            DeviceModel.RemoveNestedDevice(deviceViewModel.DeviceModel);
                            deviceViewModel.PropertyChanged -= RaiseEmptyPropertyChanged;
                        }
                    }
                    // The node detaches itself through its parent, which updates the parent's
                    // list, its model and the selection.
                    Parent.RemoveNestedDevice(this);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        protected virtual void RemoveNestedDevice(DeviceViewModel deviceViewModel)
        {
            int i = NestedDeviceList.IndexOf(deviceViewModel);

            // A device that is not in this list is ignored.
            if (i == -1)
                return;
            NestedDeviceList.RemoveAt(i);
            DeviceModel.RemoveNestedDevice(deviceViewModel.DeviceModel);
            deviceViewModel.PropertyChanged -= RaiseEmptyPropertyChanged;
            // Selection moves to the previous sibling, to the new first child, or to this node.
            // Example: with children [A, B, C], removing B (i = 1) selects A; removing A (i = 0)
            // selects B, now at index 0; removing the only child selects the parent.
            if (NestedDeviceList.Count == 0)
                IsSelected = true;
            else if (i == 0)
                NestedDeviceList[0].IsSelected = true;
            else
                NestedDeviceList[i - 1].IsSelected = true;

            RaisePropertyChanged(nameof(NestedDeviceList));
        }

        /// <summary>
        /// A lazy, pre-order, depth-first walk: for P with children A (holding A1) and B it yields
        /// P, A, A1, B. NestedDeviceList must not change while it is being enumerated.
        /// </summary>
        public IEnumerable<DeviceViewModel> SelfAndNestedDevice()
        {
            yield return this;
            foreach (var nestedDevice in NestedDeviceList.SelectMany<DeviceViewModel, DeviceViewModel>((DeviceViewModel nestedDevice) => nestedDevice.SelfAndNestedDevice()))
            {
                yield return nestedDevice;
            }
        }

        #endregion

    }
}
