/*
 * Drives the driver configuration dialog. It loads the device tree from ConfigModel into
 * DeviceViewModels, tracks edits through PropertyChanged of the root devices, and offers save,
 * cancel and license-check commands. Every long operation shares one CancellationTokenSource that
 * Dispose cancels, and IsInProgress marks running work so cancel and close can react to it. After
 * each load a map from Sdn to view model is rebuilt: CancelChanges uses it to restore selection,
 * and the license check builds a similar map of device info to set the licensing flags.
 * CanCloseView decides, with dialogs, whether the window may close, and can start a save that
 * closes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using IntellectGuiHost.Config.Common;
using IntellectGuiHost.Config.Models;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.ViewModels
{
    public class ConfigViewModel: BaseViewModel, IDisposable
    {
        readonly ConfigModel _model;

        /// <summary>
        /// Guards the replacement of RootDeviceList and the map against the license update, which
        /// walks the tree on a worker thread.
        /// </summary>
        private readonly object _lockRootListObj = new object();
        /// <summary>
        /// Every device in the tree keyed by Sdn, rebuilt after each load; a later device with the
        /// same Sdn replaces an earlier one.
        /// </summary>
        private readonly Dictionary<int, DeviceViewModel> _rootDeviceMap = 
            new Dictionary<int, DeviceViewModel>();

        #region fields
        private bool _hasChanges;
        private bool _isInProgress;
        private bool _isSavingDataProgress;

        private RelayCommand _saveChanges;
        private RelayCommand _cancelChanges;
        private RelayCommand _getLicenseStates;

        private ObservableCollection<DeviceViewModel> _rootDeviceList;
        /// <summary>
        /// Set when the user chooses to save on close; SaveChanges raises Close once it finishes,
        /// and a failed save clears the flag.
        /// </summary>
        private bool _closeAfterSave;

        private bool _canLicenseView;
        private bool _canCheckLicense = true;
        #endregion

        /// <summary>
        /// One token for all load, save and license work; Dispose cancels it.
        /// </summary>
        private CancellationTokenSource _closeCts = new CancellationTokenSource();

        private static readonly string MessageTitle = DriverConst.DriverName;

        public ConfigViewModel(ConfigModel model)
        {
            _model = model;
        }

        /// <summary>
        /// Диспетчер ConfigurationDialog
        /// </summary>
        public Dispatcher ConfigDispatcher { get; set; }

        /// <summary>
        /// Дескриптор ConfigurationDialog
        /// </summary>
        public IntPtr ConfigHandle { get; set; }

        public bool EditableBlockMode { get; set; }

        /// <summary>
        /// True if any device at any depth reports errors.
        /// </summary>
        public bool HasErrors => HasErrorsRecursive(RootDeviceList);

        private bool HasErrorsRecursive(IEnumerable<DeviceViewModel> vmList)
        {
            // A null list has no errors. Each device is checked before its nested ones, and the
            // search stops at the first device with errors.
            return vmList != null && vmList.Any((item) => 
                {
                    if (item.HasErrors)
                        return true;
                    return HasErrorsRecursive(item.NestedDeviceList);
                });
        }

        #region Properties

        public ObservableCollection<DeviceViewModel> RootDeviceList
        {
            get { return _rootDeviceList; }
            private set
            {
                _rootDeviceList = value;
                OnPropertyChanged();
            }
        }

        public bool CanLicenseView
        {
            get { return _canLicenseView; }
            private set
            {
                if (_canLicenseView == value)
                    return;
                _canLicenseView = value;
                OnPropertyChanged();
            }
        }

        public bool CanCheckLicense
        {
            get { return _canCheckLicense; }
            private set
            {
                if (_canCheckLicense == value)
                    return;
                _canCheckLicense = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Commands

        public ICommand SaveChangesCommand
        {
            get
            {
                // Save is enabled only while CanSaveChanges holds, and cancel only while
                // HasChanges holds.
                return _saveChanges ?? (_saveChanges = new RelayCommand(SaveChanges, 
                           ()=> CanSaveChanges));
            }
        }

        public ICommand CancelChangesCommand
        {
            get
            {
                return _cancelChanges ?? (_cancelChanges = new RelayCommand(CancelChanges, 
                           ()=> HasChanges));
            }
        }

        public ICommand GetLicenseStatesCommand
        {
            get
            {
                return _getLicenseStates ?? (_getLicenseStates = new RelayCommand(GetLicenseStates));
            }
        }

        #endregion Commands

        /// <summary>
        /// Being async void, this method reports nothing to its caller: cancellation and every
        /// other exception are swallowed, and the finally block re-enables the check.
        /// </summary>
        private async void GetLicenseStates()
        {
            try
            {
                ConfigInfoModel info;
                // The check stays disabled for the whole request, so it cannot be started twice at
                // once.
                CanCheckLicense = false;

                // Чтение состояния лицензий
                var map = new Dictionary<int, DeviceInfoModel>();
                // Device info is fetched with the close token, so disposing the dialog ends the
                // wait.
                info = await _model.GetInfoModel(_closeCts.Token);

                // Заполняем поля IsDeviceLicensed
                var infoModel = info;
                await Task.Run(() =>
                {
                    // The info tree is flattened by Sdn and applied on a worker thread; the lock
                    // keeps a load from replacing RootDeviceList while the flags are written.
                    InitDeviceInfoMap(infoModel?.DriverInfoModels, map);
                    lock (_lockRootListObj)
                    {
                        UpdateDeviceLicense(RootDeviceList, map, _closeCts.Token);
                    }
                }, _closeCts.Token);
                // Reached only when the update finished without an exception.
                CanLicenseView = true;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                CanCheckLicense = true;
            }
        }

        public bool IsSavingDataProgress
        {
            get { return _isSavingDataProgress; }
            private set
            {
                // Raises no change notification; each assignment passes the opposite value to
                // NativeMethods.EnableCloseMenuBtn for the dialog handle.
                _isSavingDataProgress = value;
                NativeMethods.EnableCloseMenuBtn(ConfigHandle, !value);
            }
        }

        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
            set
            {
                if (_hasChanges == value)
                    return;

                _hasChanges = value;
                OnPropertyChanged();
                // CanSaveChanges depends on HasChanges, so its notification is raised too.
                RaisePropertyChanged(nameof(CanSaveChanges));
            }
        }

        public bool CanSaveChanges
        {
            get
            {
                // Saving needs both pending changes and no errors on any device, each root
                // expanded through SelfAndNestedDevice. With no changes the result is false
                // without a scan.
                if (_hasChanges)
                    return RootDeviceList.SelectMany(x => x.SelfAndNestedDevice()).All(x => !x.HasErrors);
                return false;
            }
        }

        public bool IsInProgress
        {
            get { return _isInProgress; }
            set
            {
                if (_isInProgress == value)
                    return;

                _isInProgress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Формирует карту устройст по индексу
        /// </summary>
        /// <param name="devicesList"></param>
        private void InitDeviceMap(IEnumerable<DeviceViewModel> devicesList)
        {
            lock (_lockRootListObj)
            {
                _rootDeviceMap.Clear();
                InitDeviceMapRecursive(devicesList, _rootDeviceMap);
            }
        }

        private void InitDeviceMapRecursive(IEnumerable<DeviceViewModel> devicesList, IDictionary<int, DeviceViewModel> map)
        {
            if (devicesList == null)
                return;

            foreach (var vm in devicesList)
            {
                // Indexer assignment rather than Add, so a repeated Sdn overwrites the earlier
                // entry instead of throwing.
                map[vm.DeviceModel.Sdn] = vm;
                InitDeviceMapRecursive(vm.NestedDeviceList, map);
            }
        }

        #region Load/Save configuration
        private async Task RootDeviceListLoad(CancellationToken token, bool reload)
        {
            // New view models carry no license state yet, so the license view is hidden until the
            // next license check.
            CanLicenseView = false;
            // With reload set, LoadDataAsync is awaited; otherwise LoadLastSavedData runs
            // synchronously.
            if (reload)
            {
                await _model.LoadDataAsync(token);
            }
            else
            {
                _model.LoadLastSavedData();
            }

            token.ThrowIfCancellationRequested();

            lock (_lockRootListObj)
            {
                // The factory creates one root view model per driver instance, with no parent and
                // this object as its root.
                RootDeviceList = new ObservableCollection<DeviceViewModel>(
                    _model.DriverInstanceList.Select(x =>
                        DeviceViewModelFactory.Create(x, null, this)));

                token.ThrowIfCancellationRequested();

                foreach (var deviceVm in RootDeviceList)
                {
                    // Only root devices are subscribed here.
                    deviceVm.PropertyChanged += OnDevicePropertyChanged;
                    token.ThrowIfCancellationRequested();
                }
            }
            // The Sdn map is rebuilt on a worker thread after the list is in place, so a caller
            // that awaits this method finds the map matching the new list.
            await Task.Run(() => InitDeviceMap(RootDeviceList), token);
        }

        public async Task StartLoadData()
        {
            IsInProgress = true;
            try
            {
                // Cancellation caused by closing stays silent; any other failure is logged and
                // shown to the user.
                await RootDeviceListLoad(_closeCts.Token, true);
            }
            catch (OperationCanceledException)
            {
                
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\n" + ex.StackTrace + "\n" + ex.InnerException, LoggerMsgLevel.Release);
                MessageBoxEx.Show(ConfigDispatcher,
                                  "При загрузке данных произошла ошибка!", MessageTitle,
                                  MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                IsInProgress = false;
            }
        }

        public async Task CheckAnalyticModels()
        {
            IsInProgress = true;
            try
            {
                var token = _closeCts.Token;
                // Returns early when nothing needs creating, and the finally block still clears
                // IsInProgress. Otherwise the models are created and then saved, in that order,
                // and any failure is logged and shown.
                var devicesToCreate = await _model.GetAnalyticUpdateRequiredModels();

                // новых камер нет, выходим
                if (devicesToCreate.Count < 1)
                    return;

                // создаем камеры и добавляем в конфиг
                await _model.CreateAnalyticModels(devicesToCreate);

                // сохраняем изменения
                await _model.SaveDataAsync(token);
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\n" + ex.StackTrace + "\n" + ex.InnerException, LoggerMsgLevel.Release);
                MessageBoxEx.Show(ConfigDispatcher,
                                  "Произошла ошибка при обновлении конфигурации!", MessageTitle,
                                  MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                IsInProgress = false;
            }
        }

        #endregion

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // These properties describe selection, licensing, validation state or tree
                // display, so they do not mark the configuration as changed.
                if (e.PropertyName == nameof(DeviceViewModel.IsSelected) ||
                    e.PropertyName == nameof(DeviceViewModel.HasErrors) ||
                    e.PropertyName == nameof(DeviceViewModel.IsDeviceLicensed) ||
                    e.PropertyName == nameof(DeviceViewModel.IsAvalyticLicensed) ||
                    e.PropertyName == nameof(DeviceViewModel.CanLicenseView) ||
                    e.PropertyName == nameof(DeviceViewModel.IsExpanded) ||
                    e.PropertyName == nameof(DeviceViewModel.SelectedNestedDeviceType))
                    return;
                // Any other property marks changes. CanSaveChanges is announced again even when
                // HasChanges was already true, since a new edit can add or clear errors.
                HasChanges = true;
                RaisePropertyChanged(nameof(CanSaveChanges));
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\n" + ex.StackTrace + "\n" + ex.InnerException, LoggerMsgLevel.Release);
            }
        }

        private async void SaveChanges()
        {
            // A second save started while one runs is ignored.
            if (IsSavingDataProgress)
                return;

            var token = _closeCts.Token;
            IsInProgress = true;
            IsSavingDataProgress = true;
            try
            {
                // Yielding hands control back to the caller right after the progress flags are
                // set; CanCloseView, for example, returns false while the save continues.
                await Task.Yield();
                token.ThrowIfCancellationRequested();

                // The model saves first. The tree is then rebuilt from the saved data without
                // reading the source again, and only after that is HasChanges cleared.
                await _model.SaveDataAsync(token);
                token.ThrowIfCancellationRequested();

                // Повторно перезагружаем данные в дереве конфигурации после сохранения новой конфигурации
                await RootDeviceListLoad(token, false);
                HasChanges = false;
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\n" + ex.StackTrace + "\n" + ex.InnerException, LoggerMsgLevel.Release);
                MessageBoxEx.Show(ConfigDispatcher,
                                  "При сохранении данных произошла ошибка!", MessageTitle,
                                  MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxOptions.ServiceNotification);
                // A failed save keeps the dialog open even when a close after saving was
                // requested.
                _closeAfterSave = false;
            }
            finally
            {
                IsInProgress = false;
                IsSavingDataProgress = false;
            }

            // Checked after the finally block, so Close is raised only once the progress flags are
            // cleared; a cancelled save also reaches this check.
            if (_closeAfterSave)
            {
                Close?.Invoke(this, EventArgs.Empty);
            }
        }

        private async void CancelChanges()
        {
            // Cancelling is refused while any load or save runs, and it needs the user's
            // confirmation.
            if (IsInProgress)
                return;

            if (MessageBoxResult.Yes != MessageBoxEx.Show(ConfigDispatcher,
                                                          "Вы действительно хотите отменить изменения?",
                                                          MessageTitle,
                                                          MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                          MessageBoxOptions.ServiceNotification))
            {
                return;
            }
            IsInProgress = true;
            try
            {
                // Сохраняем ссылки на элементы, выбранные пользователем
                var devices = GetSelectedOrExpanded(RootDeviceList);

                // Reloads from the source, which replaces every view model. The DeviceModels
                // captured above are matched to the new view models by Sdn through the rebuilt
                // map.
                await RootDeviceListLoad(_closeCts.Token, true);
                if (devices?.Count > 0)
                {
                    // Восстанавливаем ссылки на выбранные элементы
                    // После чего перерисуются зависимые
                    foreach (var device in devices)
                    {
                        // Devices whose Sdn no longer exists after the reload are skipped.
                        if (_rootDeviceMap.TryGetValue(device.Sdn, out var deviceVM))
                        {
                            deviceVM.IsExpanded = device.IsExpanded;
                            deviceVM.IsSelected = device.IsSelected;
                        }
                    }
                }

                HasChanges = false;
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this failure is shown with the exception message and
                // is not logged.
                MessageBoxEx.Show(ConfigDispatcher,
                                  "Произошла ошибка при отмене изменений!\n " + ex.Message,
                                  MessageTitle,
                                  MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                IsInProgress = false;
            }
        }

        private List<DeviceModel> GetSelectedOrExpanded(IEnumerable<DeviceViewModel> devicesList)
        {
            // Depth-first: a device is listed before its nested devices, and only expanded or
            // selected ones are kept. A null list gives an empty list.
            var list = new List<DeviceModel>();
            if (devicesList == null)
                return list;

            foreach (var vm in devicesList)
            {
                if (vm.IsExpanded || vm.IsSelected)
                {
                    list.Add(vm.DeviceModel);
                }
                list.AddRange(GetSelectedOrExpanded(vm.NestedDeviceList));
            }

            return list;
        }

        #region OnClose
        public event EventHandler Close;

        /// <summary>
        /// Удаляет компоненты, из памяти, когда вышел из конфигурации
        /// и компонент удален только в памяти! 
        /// </summary>
        public void Dispose()
        {
            _model.Dispose();
            // The field is cleared before cancelling, so the source is cancelled and disposed only
            // once even if Dispose runs again.
            var cts = _closeCts;
            _closeCts = null;
            if (cts != null)
            {
                cts.Cancel();
                cts.Dispose();
            }
            _rootDeviceMap.Clear();
        }

        /// <summary>
        /// Проверка на закрытие конфигурации
        /// </summary>
        /// <returns></returns>
        public bool CanCloseView()
        {
            // Выходим без диалогов в любом случае, если происходит закрытие конфигурации 
            if (App.ShutdownStart)
                return true;

            // While work runs the user is asked first, with a stronger warning during a save;
            // answering Yes closes anyway.
            if (IsInProgress)
            {
                var message = IsSavingDataProgress
                                ? "Происходит сохранение конфигурации драйвера...\nЗакрытие конфигуратора может привести к потере данных."
                                : "Проиходит обработка данных...";

                var close = MessageBoxEx.Show(null, message + "\nВы уверены, что хотите закрыть конфигуратор? ",
                                              MessageTitle, MessageBoxButton.YesNo, MessageBoxImage.Question,
                                              MessageBoxOptions.ServiceNotification);

                return MessageBoxResult.Yes == close;
            }
            // Invalid data cannot be saved, so the only choice offered is to close without saving.
            if (HasErrors)
            {
                var close = MessageBoxEx.Show(null, "Не все данные имеют корректные значения.\r\nЕсли закрыть конфигуратор сейчас, изменения не будут сохранены! \r\nВы уверены, что хотите закрыть конфигуратор? ",
                                              MessageTitle, MessageBoxButton.YesNo, MessageBoxImage.Question,
                                              MessageBoxOptions.ServiceNotification);

                return MessageBoxResult.Yes == close;
            }
            // Yes starts a save and keeps the dialog open for now, and SaveChanges raises Close
            // afterwards unless the save fails. No closes without saving, and Cancel keeps the
            // dialog open.
            if (HasChanges)
            {
                var save = MessageBoxEx.Show(null, "Сохранить изменения? ",
                                             MessageTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Question,
                                             MessageBoxOptions.ServiceNotification);
                switch (save)
                {
                    case MessageBoxResult.Cancel:
                        return false;
                    case MessageBoxResult.Yes:
                        _closeAfterSave = true;
                        SaveChanges();
                        return false;
                    default:
                        return true;
                }
            }
            
            // With no running work, errors or changes the dialog closes without asking.
            return true;
        }

        #endregion

        #region Validators

        private void InitDeviceInfoMap(IEnumerable<DeviceInfoModel> devicesInfoList, 
            IDictionary<int, DeviceInfoModel> map)
        {
            if (devicesInfoList == null)
                return;
            foreach (var deviceInfo in devicesInfoList)
            {
                // Nested info is added before its parent, so the map covers every depth. Add
                // throws on a repeated Sdn, and in GetLicenseStates that exception ends the update
                // silently.
                var items = deviceInfo.GetNested();
                if (items != null)
                    InitDeviceInfoMap(items, map);
                map.Add(deviceInfo.Sdn, deviceInfo);
            }
        }

        private void UpdateDeviceLicense(IEnumerable<DeviceViewModel> devicesList, 
            IDictionary<int, DeviceInfoModel> map, CancellationToken token)
        {
            if (devicesList == null)
                return;

            // The token is checked at each level, so closing stops the walk between lists.
            token.ThrowIfCancellationRequested();
            foreach (var device in devicesList)
            {
                // Nested devices are updated before their parent. A device with no entry in the
                // map, or with a null entry, keeps its flags.
                if (device.NestedDeviceList != null)
                    UpdateDeviceLicense(device.NestedDeviceList, map, token);
                if(map.TryGetValue(device.DeviceModel.Sdn, out var infoModel))
                {
                    if (infoModel != null)
                    {
                        device.IsDeviceLicensed = infoModel.IsLicensed;
                        if (device is CameraViewModel)
                        {
                            var camera = device as CameraViewModel;
                            // A camera's analytic license comes from its first nested info entry;
                            // with no nested entries the camera is not licensed.
                            camera.IsAvalyticLicensed = 
                                (infoModel.GetNested()?.FirstOrDefault()?.IsLicensed ?? false);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
