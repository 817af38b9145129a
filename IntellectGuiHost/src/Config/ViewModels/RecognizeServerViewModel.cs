/*
 * Presents a recognition server device under a driver, with host and port editing and validation,
 * connect and disconnect commands that switch IsActive, and a connection check that runs in the
 * background. Turning the device on, or initializing it while active, starts a check that queries
 * the server on a thread-pool task and maps the result to a RegistratorState. A counter lets a
 * later check supersede an earlier one. After every validation, HasValidateError is recomputed
 * from the Port and Host errors, and it gates the connect command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IntellectGuiHost.Config.Common;
using IntellectGuiHost.Config.Models;
using IntellectModels;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.ViewModels
{
    public class RecognizeServerViewModel : DeviceViewModel
    {
        #region поля

        RelayCommand _connectServerCommand;
        readonly RecognizeServerModel _model;
        /// <summary>
        /// Sequence number of the latest connection check; a finished check whose number differs is
        /// discarded.
        /// </summary>
        long _checkConnectedId;
        bool _hasValidateError;
        RelayCommand _disconnectServerCommand;
        RelayCommand _checkServerConnectedCommand;
        /// <summary>
        /// Port text as typed. Only its emptiness is used by the getter, which otherwise shows the
        /// model's port.
        /// </summary>
        private string _port;

        #endregion

        public RecognizeServerViewModel(DeviceModel deviceModel, DeviceViewModel parent, ConfigViewModel root) : base(deviceModel, parent, root)
        {
            // The device model must be a RecognizeServerModel; otherwise the cast throws.
            _model = (RecognizeServerModel)deviceModel;
            _port = _model.Port.ToString();
        }

        protected override bool CanAddNestedDevice()
        {
            return false;
        }

        protected override void OnActiveStateChanged(bool isActive)
        {
            try
            {
                base.OnActiveStateChanged(isActive);

                // Deactivation marks the server as waiting; activation starts an asynchronous
                // check that is not awaited here.
                if (!isActive)
                {
                    State = RegistratorState.ConntectWaiting;
                }
                else
                {
                    CheckServerConnected(_model);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message+"\n"+ex.StackTrace+"\n"+ex.InnerException, LoggerMsgLevel.Release);
            }
        }

        #region свойства
        public bool HasValidateError
        {
            get { return _hasValidateError; }
            set
            {
                if (value == _hasValidateError) return;
                _hasValidateError = value;
                OnPropertyChanged(nameof(HasValidateError));
            }
        }
        public string Host
        {
            get { return _model.Host; }
            set
            {
                if (_model.Host == value)
                    return;
                _model.Host = value;
                OnPropertyChanged(nameof(Host));
            }
        }

        public string Port
        {
            get
            {
                // Non-empty text shows the model's port, so "080" becomes "80" once it is stored.
                if (!String.IsNullOrEmpty(_port))
                    return _model.Port.ToString();

                return _port;
            }
            set
            {
                int result;
                if (Int32.TryParse(value, out result))
                {
                    if (_model.Port == result && String.Equals(_port, value))
                        return;
                    _port = value;
                    _model.Port = result;
                    OnPropertyChanged(nameof(Port));
                    return;
                }


                // Blank text leaves the model's port unchanged; other text that does not parse is
                // dropped without notification.
                if (String.IsNullOrEmpty(value))
                {
                    _port = value;
                    OnPropertyChanged(nameof(Port));
                }
            }
        }

        public RegistratorState State
        {
            get { return _model.State; }
            set
            {
                if (_model.State == value)
                    return;

                _model.State = value;
                OnPropertyChanged(nameof(State));
            }
        }
        protected override bool CanRemoveDevice()
        {
            return true;
        }

        public override bool IsDeviceLicensed
        {
            // The getter always reports true. The setter still forwards to the base, but the value
            // set does not change what this getter returns.
            get
            {
                return true;
            }
            set
            {
                base.IsDeviceLicensed = value;
            }
        }

        public override bool CheckEmptyPropertyChanged(PropertyChangedEventArgs args)
        {
            // True only for State and HasValidateError changes; any other property name gives
            // false.
            return args.PropertyName.Equals(nameof(State)) || args.PropertyName.Equals(nameof(HasValidateError));
        }
        #endregion

        public override void ValidateAll()
        {
            ValidateProperty(nameof(Port));
            ValidateProperty(nameof(Host));
        }

        public override void Initialize()
        {
            try
            {
                base.Initialize();

                if (IsActive)
                {
                    CheckServerConnected(_model);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message+"\n"+ex.StackTrace+"\n"+ex.InnerException, LoggerMsgLevel.Release);
            }
        }

        private static bool CheckIp(string address)
        {
            if (address == null)
            {
                return false;
            }
            var bytes = address.Split('.');

            int useless;
            if (bytes.Length == 4 && bytes.All(n => int.TryParse(n, out useless)))
            {
                // int.Parse cannot fail here, because every part already parsed in the check
                // above.
                return bytes.Select(int.Parse).All(n => n < 256);
            }

            return false;
        }

        protected override void ValidateProperty(string propertyName)
        {
            try
            {
                ClearValidationErrors(propertyName);
                var hasError = false;
                switch (propertyName)
                {
                    case nameof(Port):
                        // The port must be 1 to 65535; 0 and 65536 add the range error.
                        if (String.IsNullOrEmpty(Port))
                        {
                            hasError = true;
                            AddValidationError(propertyName, "Значение поля не должно быть пустым");
                        }
                        else
                        {
                            int res;
                            if (Int32.TryParse(Port, out res) && res >= 1 && res <= 65535) break;
                            hasError = true;
                            AddValidationError(propertyName,
                                "Значение поля должно быть в диапазоне от 1 до 65535");
                        }
                        break;
                    case nameof(Host):
                        // A host made only of whitespace counts as empty.
                        if (String.IsNullOrWhiteSpace(Host))
                        {
                            hasError = true;
                            AddValidationError(propertyName, "Значение поля не должно быть пустым");
                        }
                        else
                        {
                            if (!CheckIp(Host))
                            {
                                AddValidationError(propertyName, "Недопустимый IP-адрес");
                                break;
                            }
                            var deviceWithSameIp = (Parent as DriverViewModel)
                                .NestedDeviceList.FirstOrDefault(
                                    x =>
                                        x is RecognizeServerViewModel &&
                                        Host.Equals(((RecognizeServerViewModel)x).Host) && !Equals(x));
                            if (deviceWithSameIp == null) break;
                            hasError = true;
                            AddValidationError(propertyName, $"Указанный адрес уже использует {deviceWithSameIp.Name}");
                        }
                        break;
                    // Name errors are recorded but do not affect HasValidateError, which looks
                    // only at Port and Host.
                    case nameof(Name):
                        if (String.IsNullOrEmpty(Name))
                        {
                            hasError = true;
                            AddValidationError(propertyName, "Значение поля не должно быть пустым");
                        }
                        break;
                }

                if (hasError) RaiseErrorsChanged(propertyName);

                // Recomputed on every call, whichever property was validated, so the connect
                // command sees the current Port and Host errors.
                HasValidateError = CheckErrors(new List<string> { nameof(Port), nameof(Host) });
            }
            catch (Exception ex)
            {
                // Any exception, such as one from the duplicate search, is logged, and the
                // remaining steps are skipped.
                Logger.WriteEntry(ex.Message+"\n"+ex.StackTrace+"\n"+ex.InnerException, LoggerMsgLevel.Release);
            }
        }

        #region Команды

        public ICommand ConnectServerCommand
        {
            get
            {
                // Each command is created on first access and cached, so bindings get the same
                // instance.
                return _connectServerCommand ??
                       (_connectServerCommand = new RelayCommand(() => { ServerSetConnected(true); },
                           CanSetConnected));
            }
        }

        public ICommand DisconnectServerCommand
        {
            get
            {
                return _disconnectServerCommand ??
                       (_disconnectServerCommand = new RelayCommand(() => { ServerSetConnected(false); },
                           CanSetDisconnected));
            }
        }

        public ICommand CheckServerConnectedCommand
        {
            get
            {
                return
                    _checkServerConnectedCommand ?? (_checkServerConnectedCommand = new RelayCommand(() =>
                    {
                        // No can-execute delegate is passed here, unlike the connect and
                        // disconnect commands.
                        CheckServerConnected(_model);
                    }
                    ));
            }
        }

        private bool CanSetConnected()
        {
            try
            {
                if (DeviceModel == null)
                    return false;
                // Connecting requires a model, an inactive device and no Port or Host error.
                return !IsActive && !HasValidateError;
            }
            catch
            {
            }
            return false;
        }

        private bool CanSetDisconnected()
        {
            try
            {
                // Disconnecting is offered only while the device is active.
                return DeviceModel != null && IsActive;
            }
            catch
            {
            }
            return false;
        }

        private void ServerSetConnected(bool connected)
        {
            try
            {
                // Exceptions from changing IsActive are logged at Debug level.
                IsActive = connected;
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message+ex.StackTrace+ex.InnerException,LoggerMsgLevel.Debug);
            }
        }

        private static Task<RecognizeServerInfo> GetServerConnectInfo(RecognizeServerModel model)
        {
            // GetServerInfo runs on the thread pool, so the caller does not wait on the query.
            return Task.Run(() => model.GetServerInfo());
        }

        /// <summary>
        /// This method is async void, so callers cannot await it; every exception is handled inside
        /// and turned into ConnectionError.
        /// </summary>
        private async void CheckServerConnected(RecognizeServerModel model)
        {
            try
            {
                if (model == null)
                    return;

                // Example: check 1 starts, the user switches the device off and on, and check 2
                // begins. When check 1 finishes, its number 1 no longer matches 2, and its result
                // is dropped.
                var checkConnectedId = ++_checkConnectedId;

                State = RegistratorState.CheckingConnect;

                var serverInfo = await GetServerConnectInfo(model);

                // Results are also dropped when the device was deactivated in the meantime, which
                // keeps any state set while the check ran, such as the waiting state from
                // OnActiveStateChanged.
                if (checkConnectedId != _checkConnectedId || _model == null || !IsActive)
                    return;

                // A null server info counts as not connected.
                Connected = serverInfo?.Connected ?? false;

                State = Connected ? RegistratorState.Connected : RegistratorState.ConnectionError;
            }
            catch (Exception)
            {
                State = RegistratorState.ConnectionError;
            }
        }

        /// <summary>
        /// Always true; no condition is checked.
        /// </summary>
        public bool CanGetCamsDvr()
        {
            return true;
        }

        /// <summary>
        /// Always false; the argument is not used.
        /// </summary>
        protected bool CanAvailableToUsedCams(object selectedItems)
        {
            return false;
        }
        
        #endregion
    }
}
