/*
 * Presents one video recorder's settings for editing and keeps its camera lists in step with what
 * the recorder reports. Port fields are held as text and copied into the DvrModel only when they
 * parse as integers, and ValidateProperty checks them along with the host address and the
 * credentials. CheckDvrConnected and GetCamsDvr query the recorder on a worker task, fill
 * _camsDvrMap with the cameras it reports, and rebuild CamsAvailable from the cameras not already
 * added as nested devices. Each query uses a counter, so only the result of the newest query is
 * applied. Commands move cameras between the available list and the nested device list, and
 * NestedDeviceTypeViewModel supplies the label for the nested device type offered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using IntellectGuiHost.Config.Common;
using IntellectGuiHost.Config.Models;
using IntellectModels;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.ViewModels
{
    /// <summary>
    /// Edits a recorder's DvrModel and owns its nested camera view models. The base DeviceViewModel
    /// supplies IsActive, Connected, NestedDeviceList, Root and the validation helpers used here.
    /// </summary>
    public class DvrViewModel : DeviceViewModel
    {
        /// <summary>
        /// Command fields are created on first read of their properties and reused afterwards.
        /// </summary>
        private RelayCommand _getCamsDvrCommand;
        private RelayCommand _connectDvrCommand;
        private RelayCommand _disconnectDvrCommand;
        private RelayCommand _checkDvrConnectedCommand;
        private RelayCommand<object> _addAvailableCamsCommand;
        private RelayCommand<object> _removeUsedCamsCommand;

        private ObservableCollection<AvailableCameraViewModel> _camsAvailable;
        private readonly DvrModel _model;
        /// <summary>
        /// Cameras from the recorder's last report, keyed by camera input number as text. It
        /// decides which nested cameras are active and which cameras may go back to CamsAvailable.
        /// Writes to it happen under a lock on the map itself.
        /// </summary>
        private readonly Dictionary<string, GuiCamInfo> _camsDvrMap = new Dictionary<string, GuiCamInfo>();
        /// <summary>
        /// Port texts exactly as typed, kept apart from the model's integer fields so that an
        /// emptied box can stay empty.
        /// </summary>
        private string _port;
        /// <summary>
        /// _getCamsId and _checkConnectedId are incremented when each query starts. If the value a
        /// query captured no longer matches when its await returns, a newer query has begun and the
        /// older one discards its result.
        /// </summary>
        private long _getCamsId;
        private long _checkConnectedId;
        private ActionProgress _camsGettingProgress;
        private bool _hasValidateError;
        private string _rtspPort;
        private string _httpScriptPort;
        private string _httpServerPort;

        public DvrViewModel(DeviceModel deviceModel, DeviceViewModel parent, ConfigViewModel root)
            : base(deviceModel, parent, root)
        {
            // The cast requires the device model to be a DvrModel. The port texts start from the
            // model's current numbers.
            _model = (DvrModel)deviceModel;
            _port = _model.Port.ToString();
            _rtspPort = _model.RtspPort.ToString();
            _httpServerPort = _model.HttpServerPort.ToString();
            _httpScriptPort = _model.HttpScriptPort.ToString();

            // A camera is the only nested device type offered under a recorder.
            NestedDeviceTypeList.Add(new NestedDeviceTypeViewModel(InternalDevType.INTERNAL_DEVICE_CAMERA));
        }
        protected override bool CanAddNestedDevice()
        {
            // Adding is allowed only while the count is below DriverConst.MaxCamerasCount and
            // edit-block mode is off. A null list or a null Root makes the lifted comparison
            // false, so adding is then refused.
            return NestedDeviceList?.Count < DriverConst.MaxCamerasCount && Root?.EditableBlockMode == false;
        }
        /// <summary>
        /// Deactivating resets State to NONE and marks every nested camera inactive. Activating
        /// starts a fresh connection check. Exceptions are logged and are not passed on to the
        /// caller.
        /// </summary>
        protected override void OnActiveStateChanged(bool isActive)
        {
            try
            {
                base.OnActiveStateChanged(isActive);
                if (!isActive)
                {
                    State = RegistratorState.NONE;
                    foreach (var device in NestedDeviceList)
                    {
                        (device as CameraViewModel).IsActive = false;
                    }
                }
                else
                {
                    CheckDvrConnected(_model);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(string.Format("{0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.InnerException), LoggerMsgLevel.Release);
            }
        }

        /// <summary>
        /// Runs for a camera being added. It becomes active only if the recorder's last report
        /// included its input, and its entry is removed from CamsAvailable so it cannot be picked
        /// twice.
        /// </summary>
        protected override void PrepareNewNestedDevice(DeviceViewModel deviceViewModel)
        {
            try
            {
                var cam = deviceViewModel as CameraViewModel;
                var num = cam.Input;
                var hasCams = _camsDvrMap.ContainsKey(num);
                cam.IsActive = hasCams;

                // Matches on the model's integer input, while the map lookup above uses the view
                // model's text Input.
                var os = CamsAvailable.FirstOrDefault(x => x.Input == (cam.DeviceModel as CameraModel).Input);
                if (os != null)
                    CamsAvailable.Remove(os);
                base.PrepareNewNestedDevice(deviceViewModel);
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(string.Format("{0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.InnerException), LoggerMsgLevel.Release);
            }
        }

        /// <summary>
        /// Summary error flag. CanSetConnected refuses to connect while it is true, and
        /// ValidateProperty recomputes it after every check.
        /// </summary>
        public bool HasValidateError
        {
            get { return _hasValidateError; }
            set
            {
                if (value == _hasValidateError)
                    return;
                _hasValidateError = value;
                OnPropertyChanged("HasValidateError");
            }
        }

        /// <summary>
        /// The getter returns the typed text only while that text is null or empty; otherwise it
        /// returns the model's number. Text that parses as an int updates both the text and the
        /// model. Empty text updates only the text and leaves the model's last number. Any other
        /// text is ignored. Example: typing 80 sets the model to 80; clearing the box shows it
        /// empty and validation reports it; typing abc changes nothing and raises no notification.
        /// </summary>
        public string Port
        {
            get { return string.IsNullOrEmpty(_port) ? _port : _model.Port.ToString(); }
            set
            {
                int v;
                if (int.TryParse(value, out v))
                {
                    // Returns early only when both the number and the exact text are unchanged.
                    // With 80 stored, typing 080 parses to 80 but counts as a change.
                    if (_model.Port == v && string.Equals(_port, value))
                        return;
                    _port = value;
                    _model.Port = v;
                    OnPropertyChanged("Port");
                }
                else if (string.IsNullOrEmpty(value))
                {
                    _port = value;
                    OnPropertyChanged("Port");
                }
            }
        }

        /// <summary>
        /// Uses the same text and model scheme as Port, for the HTTP server port.
        /// </summary>
        public string HttpServerPort
        {
            get { return string.IsNullOrEmpty(_httpServerPort) ? _httpServerPort : _model.HttpServerPort.ToString(); }
            set
            {
                int v;
                if (int.TryParse(value, out v))
                {
                    if (_model.HttpServerPort == v && string.Equals(_httpServerPort, value))
                        return;
                    _httpServerPort = value;
                    _model.HttpServerPort = v;
                    OnPropertyChanged("HttpServerPort");
                }
                else if (string.IsNullOrEmpty(value))
                {
                    _httpServerPort = value;
                    OnPropertyChanged("HttpServerPort");
                }
            }
        }

        /// <summary>
        /// Uses the same text and model scheme as Port, for the HTTP script port.
        /// </summary>
        public string HttpScriptPort
        {
            get { return string.IsNullOrEmpty(_httpScriptPort) ? _httpScriptPort : _model.HttpScriptPort.ToString(); }
            set
            {
                int v;
                if (int.TryParse(value, out v))
                {
                    if (_model.HttpScriptPort == v && string.Equals(_httpScriptPort, value))
                        return;
                    _httpScriptPort = value;
                    _model.HttpScriptPort = v;
                    OnPropertyChanged("HttpScriptPort");
                }
                else if (string.IsNullOrEmpty(value))
                {
                    _httpScriptPort = value;
                    OnPropertyChanged("HttpScriptPort");
                }
            }
        }

        /// <summary>
        /// Uses the same text and model scheme as Port, for the RTSP port.
        /// </summary>
        public string RtspPort
        {
            get { return string.IsNullOrEmpty(_rtspPort) ? _rtspPort : _model.RtspPort.ToString(); }
            set
            {
                int v;
                if (int.TryParse(value, out v))
                {
                    if (_model.RtspPort == v && string.Equals(_rtspPort, value))
                        return;
                    _rtspPort = value;
                    _model.RtspPort = v;
                    OnPropertyChanged("RtspPort");
                }
                else if (string.IsNullOrEmpty(value))
                {
                    _rtspPort = value;
                    OnPropertyChanged("RtspPort");
                }
            }
        }

        /// <summary>
        /// Host, Login and Password read and write the model directly and notify only on an actual
        /// change.
        /// </summary>
        public string Host
        {
            get { return _model.Host; }
            set
            {
                if (_model.Host == value)
                    return;
                _model.Host = value;
                OnPropertyChanged("Host");
            }
        }

        public string Login
        {
            get { return _model.Login; }
            set
            {
                if (_model.Login == value)
                    return;
                _model.Login = value;
                OnPropertyChanged("Login");
            }
        }

        public string Password
        {
            get { return _model.Password; }
            set
            {
                if (_model.Password == value)
                    return;
                _model.Password = value;
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// Stored on the model. CheckDvrConnected sets it to CREATING and then to the reported
        /// state, and deactivation resets it to NONE.
        /// </summary>
        public RegistratorState State
        {
            get { return _model.State; }
            set
            {
                if (_model.State == value)
                    return;
                _model.State = value;
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// Running while a recorder query is in flight. It becomes Done or Error afterwards,
        /// depending on the model's Connected flag.
        /// </summary>
        public ActionProgress CamsGettingProgress
        {
            get { return _camsGettingProgress; }
            set
            {
                if (_camsGettingProgress == value)
                    return;
                _camsGettingProgress = value;
                OnPropertyChanged("CamsGettingProgress");
            }
        }

        /// <summary>
        /// Until a collection is assigned, each read returns a new empty collection, so callers
        /// never get null; that collection is not stored.
        /// </summary>
        public ObservableCollection<AvailableCameraViewModel> CamsAvailable
        {
            get { return _camsAvailable ?? new ObservableCollection<AvailableCameraViewModel>(); }
            set
            {
                _camsAvailable = value;
                OnPropertyChanged("CamsAvailable");
            }
        }

        protected override bool CanRemoveDevice()
        {
            return true;
        }

        /// <summary>
        /// A recorder always reports as licensed; the setter still forwards the value to the base
        /// class.
        /// </summary>
        public override bool IsDeviceLicensed
        {
            get { return true; }
            set { base.IsDeviceLicensed = value; }
        }

        /// <summary>
        /// Returns true only for the four status properties named here and false for every other
        /// name. PropertyName must not be null.
        /// </summary>
        public override bool CheckEmptyPropertyChanged(PropertyChangedEventArgs args)
        {
            return args.PropertyName.Equals("CamsAvailable") ||
                   args.PropertyName.Equals("State") ||
                   args.PropertyName.Equals("CamsGettingProgress") ||
                   args.PropertyName.Equals("HasValidateError");
        }

        /// <summary>
        /// Checks only Port and Host. The other fields are validated when ValidateProperty is
        /// called with their names.
        /// </summary>
        public override void ValidateAll()
        {
            ValidateProperty("Port");
            ValidateProperty("Host");
        }

        public override void Initialize()
        {
            try
            {
                base.Initialize();
                if (IsActive)
                {
                    CheckDvrConnected(_model);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(string.Format("{0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.InnerException), LoggerMsgLevel.Release);
            }
        }

        /// <summary>
        /// Accepts exactly four dot-separated parts that each parse as an int below 256. Example: a
        /// string with three parts fails the length check, and four parts with one part of 300 fail
        /// the range check.
        /// </summary>
        private static bool CheckIp(string address)
        {
            int useless;
            if (address == null)
                return false;
            var strings = address.Split('.');
            if (strings.Length == 4 && strings.All(n => int.TryParse(n, out useless)))
                return strings.Select(int.Parse).All(n => n < 256);
            return false;
        }

        /// <summary>
        /// Clears the property's earlier errors and then rechecks it by name; an unknown name adds
        /// nothing. ErrorsChanged is raised only when an error was added. HasValidateError is then
        /// recomputed from the Port, Host, Login and Password errors only. Exceptions are logged.
        /// </summary>
        protected override void ValidateProperty(string propertyName)
        {
            try
            {
                ClearValidationErrors(propertyName);
                var errors = false;
                switch (propertyName)
                {
                    case "Port":
                        // Reads the getter, so an emptied box is caught here even though the model
                        // still holds its last number. A value outside 1 to 65535 fails the range
                        // test below.
                        if (string.IsNullOrEmpty(Port))
                        {
                            errors = true;
                            AddValidationError(propertyName, "Значение поля не должно быть пустым");
                            break;
                        }
                        int iResult;
                        if (!int.TryParse(Port, out iResult) || iResult < 1 || iResult > 65535)
                        {
                            errors = true;
                            AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 1 до 65535");
                        }
                        break;
                    // The RTSP and both HTTP port cases apply the same empty check and range check
                    // as Port.
                    case "RtspPort":
                        if (string.IsNullOrEmpty(RtspPort))
                        {
                            errors = true;
                            AddValidationError(propertyName, "Значение поля не должно быть пустым");
                            break;
                        }
                        int rReult;
                        if (!int.TryParse(RtspPort, out rReult) || rReult < 1 || rReult > 65535)
                        {
                            errors = true;
                            AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 1 до 65535");
                        }
                        break;
                    case "HttpServerPort":
                        if (string.IsNullOrEmpty(HttpServerPort))
                        {
                            errors = true;
                            AddValidationError(propertyName, "Значение поля не должно быть пустым");
                            break;
                        }
                        int hsReult;
                        if (!int.TryParse(HttpServerPort, out hsReult) || hsReult < 1 || hsReult > 65535)
                        {
                            errors = true;
                            AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 1 до 65535");
                        }
                        break;
                    case "HttpScriptPort":
                        if (string.IsNullOrEmpty(HttpScriptPort))
                        {
                            errors = true;
                            AddValidationError(propertyName, "Значение поля не должно быть пустым");
                            break;
                        }
                        int hReult;
                        if (!int.TryParse(HttpScriptPort, out hReult) || hReult < 1 || hReult > 65535)
                        {
                            errors = true;
                            AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 1 до 65535");
                        }
                        break;
                    case "Host":
                        // Host is checked in order: blank text first, then the address shape, then
                        // uniqueness among sibling recorders.
                        if (string.IsNullOrWhiteSpace(Host))
                        {
                            errors = true;
                            AddValidationError(propertyName, "Значение поля не должно быть пустым");
                        }
                        else if (!CheckIp(Host))
                        {
                            errors = true;
                            AddValidationError(propertyName, "Недопустимый IP-адрес");
                        }
                        else
                        {
                            // Parent must be a DriverViewModel. Another recorder with an identical
                            // Host string, other than this one, makes the address a duplicate, and
                            // that recorder's name goes into the message.
                            var device = (Parent as DriverViewModel).NestedDeviceList.FirstOrDefault(x => x is DvrViewModel && Host.Equals(((DvrViewModel)x).Host) && !Equals(x));
                            if (device != null)
                            {
                                errors = true;
                                AddValidationError(propertyName, "Указанный адрес уже использует " + device.Name);
                            }
                        }
                        break;
                    case "Name":
                        if (string.IsNullOrEmpty(Name))
                        {
                            errors = true;
                            AddValidationError(propertyName, "Значение поля не должно быть пустым");
                        }
                        break;
                    case "Login":
                        if (string.IsNullOrEmpty(Login))
                        {
                            errors = true;
                            AddValidationError(propertyName, "Значение поля не должно быть пустым");
                        }
                        break;
                    case "Password":
                        if (string.IsNullOrEmpty(Password))
                        {
                            errors = true;
                            AddValidationError(propertyName, "Значение поля не должно быть пустым");
                        }
                        break;
                }
                if (errors)
                    RaiseErrorsChanged(propertyName);

                HasValidateError = CheckErrors(new List<string> { "Port", "Host", "Login", "Password" });
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(string.Format("{0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.InnerException), LoggerMsgLevel.Release);
            }
        }

        /// <summary>
        /// Runs the camera query with useDispatcher false.
        /// </summary>
        public ICommand GetCamsDvrCommand
        {
            get { return _getCamsDvrCommand ?? (_getCamsDvrCommand = new RelayCommand(GetCamsDvr)); }
        }

        /// <summary>
        /// Connecting and disconnecting only set IsActive through DvrSetConnected. Each command is
        /// enabled by the matching Can method.
        /// </summary>
        public ICommand ConnectDvrCommand
        {
            get
            {
                return _connectDvrCommand ?? (_connectDvrCommand = new RelayCommand(() => DvrSetConnected(true),
                    CanSetConnected));
            }
        }

        public ICommand DisconnectDvrCommand
        {
            get
            {
                return _disconnectDvrCommand ?? (_disconnectDvrCommand = new RelayCommand(() => DvrSetConnected(false),
                    CanSetDisconnected));
            }
        }

        public ICommand CheckDvrConnectedCommand
        {
            get
            {
                return _checkDvrConnectedCommand ??
                       (_checkDvrConnectedCommand = new RelayCommand(() => CheckDvrConnected(_model)));
            }
        }

        /// <summary>
        /// Receives the list control's selected items as its parameter. It is enabled only when the
        /// selection fits in the free camera slots.
        /// </summary>
        public ICommand AddAvailableCamsCommand
        {
            get
            {
                return _addAvailableCamsCommand ?? (_addAvailableCamsCommand = new RelayCommand<object>(AvailableToUsedCams,
                    CanAvailableToUsedCams));
            }
        }

        public ICommand RemoveUsedCamsCommand
        {
            get
            {
                return _removeUsedCamsCommand ??
                       (_removeUsedCamsCommand = new RelayCommand<object>(UsedToAvailableCams));
            }
        }

        /// <summary>
        /// Returns a removed camera to CamsAvailable only if the recorder's last report still
        /// contains its input; otherwise nothing is added.
        /// </summary>
        public void UpdateAvailableCamsList(CameraViewModel model)
        {
            if (model == null)
            {
                return;
            }
            GuiCamInfo value = null;
            if (_camsDvrMap.TryGetValue(model.Input, out value))
            {
                CamsAvailable.Add(new AvailableCameraViewModel(value));
            }
        }

        /// <summary>
        /// Connecting requires a model, an inactive device and no validation error. Any exception
        /// while checking returns false.
        /// </summary>
        private bool CanSetConnected()
        {
            try
            {
                return DeviceModel != null && !IsActive && !HasValidateError;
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
                return DeviceModel != null && IsActive;
            }
            catch
            {
            }
            return false;
        }

        private void DvrSetConnected(bool connected)
        {
            try
            {
                IsActive = connected;
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + e.StackTrace + e.InnerException, LoggerMsgLevel.Debug);
            }
        }

        /// <summary>
        /// Increments the query id, empties the camera map and CamsAvailable (through the
        /// dispatcher when asked), sets progress to Running, and then awaits the recorder info. The
        /// result is applied only if no newer query started in the meantime: CamsAvailable is
        /// rebuilt, progress becomes Done or Error from the model's Connected flag, and nested
        /// camera states are refreshed. Any exception sets progress to Error.
        /// </summary>
        private async Task GetCamsDvr(bool useDispatcher)
        {
            try
            {
                var id = ++_getCamsId;
                if (useDispatcher)
                {
                    Root?.ConfigDispatcher.Invoke(ClearCamsAvailable);
                }
                else
                {
                    lock (_camsDvrMap)
                    {
                        _camsDvrMap?.Clear();
                    }
                    CamsAvailable?.Clear();
                }
                CamsGettingProgress = ActionProgress.Running;
                var camsList = await GetDvrConnectInfo(_model);
                // Example: if a second call starts while the first is awaiting, _getCamsId becomes
                // 2, and the first call, holding 1, skips this block.
                if (id == _getCamsId && _model != null)
                {
                    var camsAvailable = GetAvailableCams(camsList.CamsInfo);
                    if (useDispatcher)
                    {
                        Root?.ConfigDispatcher.Invoke(() => CamsAvailable = camsAvailable);
                    }
                    else
                    {
                        CamsAvailable = camsAvailable;
                    }
                    CamsGettingProgress = _model != null && _model.Connected
                        ? ActionProgress.Done
                        : ActionProgress.Error;
                    await UpdateActiveStateCameras();
                }
            }
            catch (Exception)
            {
                CamsGettingProgress = ActionProgress.Error;
            }
        }

        /// <summary>
        /// Runs on a worker task over the list captured beforehand. A nested camera is active when
        /// the map holds a non-null entry for its input, and Connected then copies that entry's
        /// flag. A camera missing from the map is set inactive but connected.
        /// </summary>
        private async Task UpdateActiveStateCameras()
        {
            var list = NestedDeviceList;
            await Task.Run(() =>
            {
                foreach (CameraViewModel item in list.Cast<CameraViewModel>())
                {
                    GuiCamInfo value = null;
                    var hasDvrCam = _camsDvrMap.TryGetValue(item.Input, out value) && value != null;
                    item.IsActive = hasDvrCam;
                    item.Connected = !hasDvrCam || value.Connected;
                }
            });
        }

        /// <summary>
        /// Parameterless entry point for the command. Errors are caught inside GetCamsDvr(bool).
        /// </summary>
        private async void GetCamsDvr() => await GetCamsDvr(false);

        /// <summary>
        /// Runs the model's recorder query on the thread pool, so the calling thread is not blocked
        /// while it waits.
        /// </summary>
        private async Task<DvrConnectionInfo> GetDvrConnectInfo(DvrModel model)
        {
            return await Task.Run(() => model.GetDvrInfo());
        }

        /// <summary>
        /// Runs on activation, on initialization when active, and from its command. It sets State
        /// to CREATING, clears the list and the map on the config dispatcher, and awaits the
        /// recorder info. The result is dropped if a newer check has begun, the model is null, or
        /// the device was deactivated in the meantime. Otherwise the connection flags and State are
        /// taken from the result.
        /// </summary>
        private async void CheckDvrConnected(DvrModel model)
        {
            try
            {
                if (model == null)
                    return;
                var checkConnectedId = ++_checkConnectedId;
                State = RegistratorState.CREATING;
                Root?.ConfigDispatcher.Invoke(() =>
                {
                    CamsAvailable?.Clear();
                    lock (_camsDvrMap)
                    {
                        _camsDvrMap?.Clear();
                    }
                });
                CamsGettingProgress = ActionProgress.Running;
                var info = await GetDvrConnectInfo(model);
                if (checkConnectedId != _checkConnectedId || _model == null || !IsActive)
                {
                    return;
                }
                Connected = model.Connected = info.Connected;
                // A PROBABLY_LOST report is shown as CONNECTED; every other state is used as
                // reported.
                State = info.State != RegistratorState.PROBABLY_LOST
                    ? info.State
                    : RegistratorState.CONNECTED;
                // When connected, the available list is rebuilt and each nested camera takes its
                // state from the map. When not connected, every nested device is set inactive with
                // Connected true.
                if (Connected)
                {
                    var camsAvailable = GetAvailableCams(info.CamsInfo);
                    Root?.ConfigDispatcher.Invoke(() => CamsAvailable = camsAvailable);
                    await UpdateActiveStateCameras();
                }
                else
                    if (NestedDeviceList != null)
                    foreach (var device in NestedDeviceList)
                    {
                        device.IsActive = false;
                        device.Connected = true;
                    }
                CamsGettingProgress = _model != null && _model.Connected ? ActionProgress.Done : ActionProgress.Error;
            }
            catch (Exception)
            {
                CamsGettingProgress = ActionProgress.Error;
            }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool CanGetCamsDvr()
        {
            return true;
        }

        /// <summary>
        /// Returns true only for a non-empty IList selection whose count fits in the free slots.
        /// Example: with two slots free below MaxCamerasCount, a selection of 2 passes and a
        /// selection of 3 fails. A selection that is not an IList throws on the cast, which is
        /// logged, and the method returns false.
        /// </summary>
        protected bool CanAvailableToUsedCams(object selectedItems)
        {
            try
            {
                if ((selectedItems == null) || (((IList)selectedItems)?.Count < 1))
                {
                    return false;
                }
                var selectedItemsCount = ((IList)selectedItems).Count;
                if (selectedItemsCount < 1)
                {
                    return false;
                }

                if (selectedItemsCount <= (DriverConst.MaxCamerasCount - NestedDeviceList.Count))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.WriteEntry($"{e.Message}\n{e.StackTrace}\n{e.InnerException}", LoggerMsgLevel.Release);
            }

            return false;
        }

        /// <summary>
        /// Adds each selected camera to the model as a camera-type nested device, wraps it through
        /// AddNestedDevice, and then notifies NestedDeviceList. An item that is not an
        /// AvailableCameraViewModel throws during the loop; the exception is logged, and the items
        /// before it stay added.
        /// </summary>
        internal void AvailableToUsedCams(object selectedItems)
        {
            try
            {

                var array = ((IList)selectedItems).Cast<AvailableCameraViewModel>();
                if (array == null)
                {
                    return;
                }

                // Copies the selection first, so the loop does not enumerate the live selection
                // while cameras are being added.
                foreach (var item in new List<AvailableCameraViewModel>(array))
                {
                    var nestedDeviceModel = _model.AddNestedDevice(item.Model, InternalDevType.INTERNAL_DEVICE_CAMERA);
                    AddNestedDevice(nestedDeviceModel);
                }

                RaisePropertyChanged("NestedDeviceList");
            }
            catch (Exception e)
            {
                Logger.WriteEntry($"{e.Message}\n{e.StackTrace}\n{e.InnerException}", LoggerMsgLevel.Release);
            }
        }

        /// <summary>
        /// Asks for confirmation in a Yes/No box. On Yes, each selected camera's nested entry,
        /// matched by Input, is removed from the model and from the list, its change handler is
        /// detached, and the camera returns to CamsAvailable if the recorder reported it.
        /// </summary>
        private void UsedToAvailableCams(object selectedItems)
        {
            try
            {
                if (selectedItems == null)
                    return;
                if (MessageBoxResult.Yes == MessageBox.Show("Действительно удалить?", DriverConst.DriverName, MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.None, MessageBoxOptions.ServiceNotification))
                {
                    // Copied first, so removals from NestedDeviceList during the loop do not
                    // disturb the enumeration of the selection.
                    var items = new List<CameraViewModel>(((IList)selectedItems).Cast<CameraViewModel>());
                    foreach (var item in items)
                    {
                        var i = NestedDeviceList.FirstOrDefault(x => (x as CameraViewModel).Input == item.Input);
                        if (i != null)
                        {
                            DeviceModel.RemoveNestedDevice(i.DeviceModel);
                            i.PropertyChanged -= RaiseEmptyPropertyChanged;
                            NestedDeviceList.Remove(i);

                            UpdateAvailableCamsList(item);
                        }
                    }

                    RaisePropertyChanged("NestedDeviceList");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(string.Format("{0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.InnerException), LoggerMsgLevel.Release);
            }
        }

        /// <summary>
        /// Compares the integer input of each nested device's CameraModel; a nested model of any
        /// other type makes the cast throw.
        /// </summary>
        private bool PresentInNestedDeviceList(int cameraInput)
        {
            return NestedDeviceList.Any(x => ((CameraModel)x.DeviceModel).Input == cameraInput);
        }

        /// <summary>
        /// Replaces the map with copies of the given cameras keyed by input text, and returns view
        /// models for the cameras not already nested. An array is used as given, while any other
        /// sequence keeps only its Enabled entries. Two cameras with the same input make Add throw
        /// after the map has already been cleared.
        /// </summary>
        private ObservableCollection<AvailableCameraViewModel> GetAvailableCams(IEnumerable<GuiCamInfo> camsInfoList)
        {
            var camsAvailable = new List<GuiCamInfo>();
            GuiCamInfo[] cams = camsInfoList as GuiCamInfo[] ?? camsInfoList.Where(x => x.Enabled).ToArray();

            lock (_camsDvrMap)
            {
                _camsDvrMap.Clear();
                foreach (var info in cams)
                {
                    _camsDvrMap.Add(info.Input.ToString(), new GuiCamInfo(info));
                }
            }
            camsAvailable.AddRange(
                         cams.Where(camInfo => !PresentInNestedDeviceList(camInfo.Input)));
            return AvailableCameraViewModel.Create(camsAvailable);
        }
        /// <summary>
        /// Dispatcher callback for GetCamsDvr that clears the displayed list and the map together.
        /// </summary>
        private void ClearCamsAvailable()
        {
            CamsAvailable?.Clear();
            lock (_camsDvrMap)
            {
                _camsDvrMap?.Clear();
            }
        }
    }
    /// <summary>
    /// Display wrapper for one nested device type offered under a recorder.
    /// </summary>
    public class NestedDeviceTypeViewModel : BaseViewModel
    {
        public InternalDevType _type;

        public NestedDeviceTypeViewModel(InternalDevType type)
        {
            _type = type;
        }

        public string Info => ConvertToString(_type);

        public InternalDevType Type => _type;

        /// <summary>
        /// Maps a type to its display label. UNKNOWN gives an empty string, and any value not
        /// listed throws ArgumentOutOfRangeException.
        /// </summary>
        public static string ConvertToString(InternalDevType type)
        {
            switch (type)
            {
                case InternalDevType.INTERNAL_DEVICE_UNKNOWN:
                    return string.Empty;
                case InternalDevType.INTERNAL_DEVICE_CAMERA:
                    return "Видеокамера";
                case InternalDevType.INTERNAL_DEVICE_NEURO:
                    return "Сервер распознавания";
                case InternalDevType.INTERNAL_DEVICE_DVR:
                    return "Видеорегистратор";
                default:
                    throw new ArgumentOutOfRangeException($"Не задано значение для InternalDevType {type}");
            }
        }
    }
}
