/*
 * Builds the device view model for a DriverModel. It adds a screen settings view model, offers DVR
 * and recognition-server children, and caps how many of each can be added.
 */
using IntellectGuiHost.Config.Common;
using IntellectGuiHost.Config.Models;
using IntellectModels;
using System;
using System.ComponentModel;
using System.Linq;

namespace IntellectGuiHost.Config.ViewModels
{
    public class DriverViewModel : DeviceViewModel
    {
        #region private elements

        private readonly DriverModel _model;

        #endregion

        #region constructors

        public DriverViewModel(DeviceModel deviceModel, DeviceViewModel parent, ConfigViewModel root)
            : base(deviceModel, parent, root)
        {
            // The cast throws unless the model is a DriverModel, which holds when the factory
            // builds this class from its own mapping.
            _model = (DriverModel)deviceModel;
            ScreenSettings = new PolyscreenSettingsViewModel(_model.ScreenSettings);
            // Settings changes bubble up through RaiseEmptyPropertyChanged; because the settings
            // object is not a DeviceViewModel, they are filtered only by property name.
            ScreenSettings.PropertyChanged += RaiseEmptyPropertyChanged;
            // Dvr is added first, so it becomes the default SelectedNestedDeviceType.
            NestedDeviceTypeList.Add(new NestedDeviceTypeViewModel(InternalDevType.Dvr));
            NestedDeviceTypeList.Add(new NestedDeviceTypeViewModel(InternalDevType.RecognizeServer));
        }

        #endregion

        #region public properties
   
        public override bool CheckEmptyPropertyChanged(PropertyChangedEventArgs args)
        {
            // Returning false lets changes raised by a driver pass its parent's sender check
            // instead of being suppressed.
            return false;
        }

        public PolyscreenSettingsViewModel ScreenSettings { get; }

        public bool EnabledDebugMsg
        {
            get => _model.DrvSettings.EnabledDebugMsg;
            set
            {
                if (_model.DrvSettings.EnabledDebugMsg == value)
                    return;
                _model.DrvSettings.EnabledDebugMsg = value;
                OnPropertyChanged(nameof(EnabledDebugMsg));
            }
        }

        #endregion

        #region methods

        protected override bool CanAddNestedDevice()
        {
            try
            {
                if (Root == null || Root.EditableBlockMode)
                    return false;
                // Any selected type other than Dvr is counted against the recognition-server
                // limit. Example: with MaxDvrsCount DVR children present and Dvr selected, the
                // count is not below the limit, so adding is disabled. Exceptions are logged and
                // also disable adding.
                if (SelectedNestedDeviceType.Type == InternalDevType.Dvr)
                    return (NestedDeviceList?.Count(x => x is DvrViewModel)) < DriverConst.MaxDvrsCount;

                return NestedDeviceList?.Count(x => x is RecognizeServerViewModel) < DriverConst.MaxRecognizeServersCount;
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + ex.StackTrace, LoggerMsgLevel.Release);
            }

            return false;
        }

        public override void ValidateAll()
        {
            ScreenSettings.ValidateAll();
        }

        public override bool HasErrors => base.HasErrors || ScreenSettings.HasErrors;

        protected override void ValidateProperty(string propertyName)
        {
            // Errors for every property are cleared without any check, so the driver's error state
            // comes only from ScreenSettings through HasErrors.
            ClearValidationErrors(propertyName);
        }

        #endregion
    }
}
