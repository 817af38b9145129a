/*
 * Wraps one CameraModel for the configuration tree: the settings read from the model and write
 * through to it, and most setters skip the notification when the value is unchanged. Input and
 * CompressImageQuality are edited as text. The last typed string is kept in a field so an empty
 * box can be shown, while a valid number goes straight to the model. Initialize seeds these
 * strings from the model. Validation checks the input number's range and its uniqueness among the
 * parent DvrViewModel's cameras, the name, and the quality range, and both licensing flags report
 * true while the parent is inactive.
 */
using System;
using System.ComponentModel;
using System.Linq;
using IntellectGuiHost.Config.Models;
using System.Collections.ObjectModel;

namespace IntellectGuiHost.Config.ViewModels
{
    public class CameraViewModel : DeviceViewModel
    {
        readonly CameraModel _model;
        string _input;
        string _compressImageQuality;
        #region record timeout

        /// <summary>
        /// Shared by every camera: the preset durations, from 5 seconds to 10 minutes, are built
        /// once on first access and reused, so ArchiveRecordTime returns one of these same
        /// instances.
        /// </summary>
        private static ObservableCollection<TimeIntervalViewModel> _durationRecTime;

        /// <summary>
        /// Cached preset matching the model's archive record time; the getter resolves it lazily.
        /// </summary>
        private TimeIntervalViewModel _archiveRecordTime;

        #endregion

        public CameraViewModel(DeviceModel deviceModel, DeviceViewModel parent, ConfigViewModel root)
            : base(deviceModel, parent, root)
        {
            _model = (CameraModel)deviceModel;
        }

        public static ObservableCollection<TimeIntervalViewModel> DurationRecordTime
        {
            get
            {
                return _durationRecTime ?? (_durationRecTime = new ObservableCollection<TimeIntervalViewModel>()
                {
                    new TimeIntervalViewModel(new TimeInterval(TimeIntervalType.Sec,5)),
                    new TimeIntervalViewModel(new TimeInterval(TimeIntervalType.Sec,10)),
                    new TimeIntervalViewModel(new TimeInterval(TimeIntervalType.Sec,20)),
                    new TimeIntervalViewModel(new TimeInterval(TimeIntervalType.Sec,30)),
                    new TimeIntervalViewModel(new TimeInterval(TimeIntervalType.Min,1)),
                    new TimeIntervalViewModel(new TimeInterval(TimeIntervalType.Min,5)),
                    new TimeIntervalViewModel(new TimeInterval(TimeIntervalType.Min,10))
                });
            }
        }
        public TimeIntervalViewModel ArchiveRecordTime
        {
            get
            {
                // Picks the preset whose interval compares equal to the model value. If the model
                // holds a duration that is not in the list, the result is null and the lookup is
                // repeated on every read.
                if (_archiveRecordTime == null)
                    _archiveRecordTime = DurationRecordTime.FirstOrDefault((x) => x.CompareTo(_model.ArchiveRecordTime) == 0);
                return _archiveRecordTime;
            }
            set
            {
                // Reads the getter, not the field, so the cached preset is resolved before
                // comparing; a null preset never matches, so the value is taken.
                if (ArchiveRecordTime?.CompareTo(value) == 0)
                    return;

                _archiveRecordTime = value;
                // The model stores only the interval, not the view model wrapper.
                _model.ArchiveRecordTime = value.Interval;
                OnPropertyChanged();
            }
        }

        public string Input
        {
            get
            {
                // A null or empty string is returned as is, so the box can stay blank while the
                // model keeps its last number. Non-empty text is shown as the model number: after
                // typing "007" the model holds 7 and the getter returns "7". Until Initialize
                // runs, the field is null and the getter returns null.
                if (string.IsNullOrEmpty(_input))
                    return _input;
                return _model.Input.ToString();
            }
            set
            {
                int input;
                // The guard compares both the number and the typed text, so retyping the same
                // number differently, such as "7" after "07", still stores the text and notifies.
                if (int.TryParse(value, out input))
                {
                    if (_model.Input == input && string.Equals(_input, value))
                        return;

                    _input = value;
                    _model.Input = input;
                    OnPropertyChanged();
                }
                else if (string.IsNullOrEmpty(value))
                {
                    _input = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool AlarmEnabled
        {
            get { return _model.AlarmEnabled; }
            set
            {
                if (_model.AlarmEnabled == value)
                    return;

                _model.AlarmEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool SaveEventImage
        {
            get
            {
                return _model.SaveEventImage;
            }
            set
            {
                if (_model.SaveEventImage == value)
                    return;

                _model.SaveEventImage = value;
                OnPropertyChanged();
            }
        }

        public bool CompressEventImage
        {
            get
            {
                return _model.CompressEventImage;
            }
            set
            {
                if (_model.CompressEventImage == value)
                    return;

                _model.CompressEventImage = value;
                OnPropertyChanged();
            }
        }

        public string CompressImageQuality
        {
            get
            {
                if (string.IsNullOrEmpty(_compressImageQuality))
                    return _compressImageQuality;
                return _model.CompressImageQuality.ToString();
            }
            set
            {
                int quality;
                if (int.TryParse(value, out quality))
                {
                    if (_model.CompressImageQuality == quality && string.Equals(_compressImageQuality, value))
                        return;

                    _compressImageQuality = value;
                    _model.CompressImageQuality = quality;
                    OnPropertyChanged();
                }
                else if (string.IsNullOrEmpty(value))
                {
                    _compressImageQuality = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool AnalyticEnabled
        {
            get
            {
                return _model.AnalyticEnabled;
            }
            set
            {
                if (_model.AnalyticEnabled == value)
                    return;

                _model.AnalyticEnabled = value;
                OnPropertyChanged();
            }
        }

        public override bool IsAvalyticLicensed
        {
            get
            {
                // Analytic licensing is only required when the parent is active and analytics are
                // switched on; otherwise the camera reports licensed. A missing license object
                // counts as not licensed.
                if (Parent.IsActive && AnalyticEnabled)
                    return _model?.AnalyticLicense?.IsDeviceLicensed == true;
                return true;

            }
            set
            {
                // With no license object there is nothing to store, but the notification is still
                // raised so that bindings read the getter again.
                if (_model.AnalyticLicense != null)
                {
                    if (_model.AnalyticLicense.IsDeviceLicensed == value)
                        return;
                    _model.AnalyticLicense.IsDeviceLicensed = value;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Модель данных
        /// </summary>
        public CameraModel Model
        {
            get { return _model; }
        }

        public override bool IsDeviceLicensed
        {
            get
            {
                // Same rule as for analytics: a camera under an inactive parent counts as
                // licensed.
                if (Parent.IsActive)
                    return DeviceModel.IsDeviceLicensed;
                return true;
            }
            set
            {
                if (DeviceModel.IsDeviceLicensed == value)
                    return;

                DeviceModel.IsDeviceLicensed = value;
                OnPropertyChanged(nameof(IsDeviceLicensed));
            }
        }

        #region DeviceModel

        /// <summary>
        /// Cameras are leaves in the tree: no nested devices can be added under them.
        /// </summary>
        protected override bool CanAddNestedDevice()
        {
            return false;
        }

        protected override bool CanRemoveDevice()
        {
            return true;
        }

        /// <summary>
        /// Вызывается при добавлении нового устройсва
        /// </summary>
        public override void Initialize()
        {
            try
            {
                base.Initialize();

                // A camera added under an inactive parent is switched off as well.
                if (!Parent.IsActive)
                    IsActive = false;

                // Seeds the text fields from the model so the Input and CompressImageQuality
                // getters, which show the model value only for non-empty text, display the stored
                // numbers.
                _input = _model?.Input.ToString();
                _compressImageQuality = _model?.CompressImageQuality.ToString();
            }
            catch (Exception ex)
            {
                // Errors are only logged; nothing is rethrown from Initialize.
                Logger.WriteEntry(ex.Message + "\n" + ex.StackTrace + "\n" + ex.InnerException, LoggerMsgLevel.Release);
            }
        }

        protected override bool RemoveDevice()
        {
            try
            {
                // After the base removal succeeds, a DvrViewModel parent is asked to update its
                // list of available cameras, and any other parent type is skipped. An exception is
                // logged and reported as false.
                if (base.RemoveDevice())
                {
                    (Parent as DvrViewModel)?.UpdateAvailableCamsList(this);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\n" + ex.StackTrace + "\n" + ex.InnerException, LoggerMsgLevel.Release);
            }
            return false;
        }

        /// <summary>
        /// Обработка свойств, на которые не нужно вызывать событие изменения CanSaveChanges
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public override bool CheckEmptyPropertyChanged(PropertyChangedEventArgs args)
        {
            // Only IsActive changes are reported as ones that should not affect CanSaveChanges;
            // every other property returns false.
            return args.PropertyName.Equals(nameof(IsActive));
        }

        #endregion

        #region BaseValidation

        public override void ValidateAll()
        {
            // Only Input is checked here; Name and CompressImageQuality are validated only through
            // ValidateProperty calls made for their own names.
            ValidateProperty(nameof(Input));
        }

        /// <summary>
        /// Валидация
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void ValidateProperty(string propertyName)
        {
            try
            {
                // Old messages for this property are dropped first, so a value that now passes is
                // left with no errors.
                ClearValidationErrors(propertyName);
                var raiseErrors = false;
                switch (propertyName)
                {
                    case nameof(Input):
                        var value = 0;
                        // Unparsable text, including an empty box, or a number outside 0 to
                        // 999999999 fails. The break skips the duplicate check, so only one
                        // message is added.
                        if (!int.TryParse(Input, out value) || value < 0 || value > 999999999)
                        {
                            raiseErrors = true;
                            AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 0 до 999999999");
                            break;
                        }

                        // Проверяем, нет ли уже камеры с таким номером видеовхода
                        var existingCamera = (Parent as DvrViewModel).NestedDeviceList
                            .Cast<CameraViewModel>().FirstOrDefault(x => Input.Equals(x.Input) && !Equals(x));
                        // The lookup compares the Input text of the parent's other cameras with
                        // this one and skips this instance. Because initialized getters show the
                        // model number, "007" here matches a sibling holding 7. The message names
                        // the camera found.
                        if (existingCamera != null)
                        {
                            raiseErrors = true;
                            AddValidationError(propertyName,
                                "Видеовход уже использует " + existingCamera.Name);
                        }
                        break;

                    case nameof(Name):
                        if (string.IsNullOrEmpty(Name))
                        {
                            raiseErrors = true;
                            AddValidationError(propertyName, "Значение поля не должно быть пустым");
                        }
                        break;
                    case nameof(CompressImageQuality):
                        var quality = 0;
                        // A failed parse leaves quality at 0, so empty or non-numeric text falls
                        // outside 1 to 100 and is reported like an out-of-range number.
                        int.TryParse(CompressImageQuality, out quality);
                        if (quality < 1 || quality > 100)
                        {
                            raiseErrors = true;
                            AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 1 до 100");
                            break;
                        }
                        break;
                }
                // ErrorsChanged is raised only when a message was added; clearing old messages
                // alone does not raise it.
                if (raiseErrors)
                    RaiseErrorsChanged(propertyName);
            }
            catch (Exception ex)
            {
                // Any exception during validation is logged and swallowed.
                Logger.WriteEntry(ex.Message + "\n" + ex.StackTrace + "\n" + ex.InnerException, LoggerMsgLevel.Release);
            }
        }
        #endregion
    }
}
