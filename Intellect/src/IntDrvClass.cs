/*
 * Runs a driver that loads its logical devices from the host's device manager, builds live Device
 * objects from them and routes commands by SDN to those devices, mostly cameras. It keeps two
 * separate model lists. LoadDevices builds a working list for the running device tree and its SDN
 * lookup map. A configuration list, cached under a lock, is exposed by GetDriverInfoModels as info
 * models, and SaveConfig merges edited info back into it before writing it to the device manager.
 * Local settings are read and written under a named global mutex and copied onto every driver
 * model, while a background thread keeps reconnecting the client-host channel.
 */
using Fors.Bastion.Com;
using IntellectModels;
using IntellectModels.ConfigModels;
using Intellect.Client;
using Intellect.Common;
using Intellect.Gui;
using Intellect.LocalSettings;
using Intellect.Messages;
using Intellect.Models;
using Intellect.Transport;
using ESProm.Bastion.IKDv2;
using ESProm.Bastion.IKDv2.Devices;
using ESProm.Bastion.IKDv2.Sources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ESProm.Addons.NDebug.Common;

namespace Intellect
{
    public class IntDrvClass
    {
        private readonly IBCore2 _core;
        /// <summary>
        /// Maps SDN to every device of the running tree, nested ones included; filled by
        /// LoadDevices and cleared by DoneDevices.
        /// </summary>
        private readonly Dictionary<int, Device> _deviceMap;
        /// <summary>
        /// Cloned device list from the last configuration load; SaveConfig writes this same list
        /// back through the device manager.
        /// </summary>
        private IBUnknownList _configDeviceUnknownList;
        /// <summary>
        /// Models behind the running devices; disposed in DoneDevices and handed to Relicense.
        /// </summary>
        private List<DeviceModel> _workModelList;
        /// <summary>
        /// Cached configuration models, read and replaced only while _configLockObj is held.
        /// </summary>
        private List<DeviceModel> _configModelList;
        private readonly object _configLockObj = new object();
        /// <summary>
        /// Non-null while the check thread runs; StartCheckClient uses it as a guard against a
        /// second start.
        /// </summary>
        private CancellationTokenSource _clientCheckTcs;
        private Thread _clientCheckThread;
        private DrvGui _gui;
        private ClientHostProxy _clientHostProxy;
        /// <summary>
        /// Список окон
        /// </summary>
        public WindowsList OpenWindows { get; }

        /// <summary>
        /// API Бастиона
        /// </summary>
        public IBCore3 Core => _core as IBCore3;

        /// <summary>
        /// Порт драйвера
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Сокет драйвера
        /// </summary>
        public int Socket { get; }

        /// <summary>
        /// время запуска драйвера
        /// </summary>
        public DateTime UtcStartTime { get; }

        public IntDrvClass(int port, int socket, IBCore2 core)
        {
            // The calling thread blocks for seven seconds before anything is set up, so
            // UtcStartTime is taken after that pause.
            Thread.Sleep(7000);
            UtcStartTime = DateTime.UtcNow;           
            _core = core;
            Port = port;
            Socket = socket;
            _deviceMap = new Dictionary<int, Device>();

            // The same binary runs as host or client. The role picks the pipe name and the client's
            // arguments, and only the client starts the GUI and the window list; both keep the
            // client connected through the check thread.
            var isHost = (_core as IBCore4).IsDriverHost();
            _clientHostProxy = new ClientHostProxy(isHost ? DriverConst.UniversalHostPipeName : DriverConst.UniversalClientPipeName, isHost);
            Messenger = new BastionMessenger(core, this, _clientHostProxy);
            _gui = new DrvGui(this);
            // The driver port is passed to the license manager as its uint argument.
            License = new LicenseManager(_core, (uint)Port); 
            OpenWindows = new WindowsList();

            if (!Messenger.IsDriverHost)
            {
                _gui.Init();
                OpenWindows.Load();
            }
            // The check thread starts in both roles and is stopped only by Done.
            StartCheckClient();
        }

        /// <summary> Менеджер устройств Бастиона </summary>
        private IBDeviceManager3 DeviceManager => (IBDeviceManager3)_core.DeviceManager;

        /// <summary>
        /// Список корневых устройств драйвера
        /// </summary>
        public List<Device> RootDeviceList { get; private set; }

        /// <summary>
        /// Менеджер лицензии драйвера
        /// </summary>
        internal LicenseManager License { get; private set; }

        /// <summary>
        /// Класс отправки сообщений в Интеллект
        /// </summary>
        public BastionMessenger Messenger { get; private set; }

        private static void LogException(Exception ex)
        {
            // Message, stack trace and inner exception are joined without separators and sent as
            // one red debug message.
            Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException, NDebugColor.Red);
        }

        private void ApplyLocalSettingToModels(IntellectSettings settings, IEnumerable<DeviceModel> modelList)
        {
            // Cast throws InvalidCastException if any model is not a DriverModel; otherwise every
            // driver model receives the loaded driver and screen settings.
            foreach (var driverModel in modelList.Cast<DriverModel>())
            {
                driverModel.DrvSettings = settings.DriverSettings;
                driverModel.ScreenSettings = settings.ScreenSettings;
            }
        }

        private IntellectSettings GetLocalSettingsFromModels(IEnumerable<DeviceModel> models)
        {
            IntellectSettings result = new IntellectSettings();
            // Each model overwrites the previous values, so the result holds the last model's
            // settings; with no models it stays a freshly constructed IntellectSettings.
            foreach (var driverModel in models.Cast<DriverModel>())
            {
                result.DriverSettings = driverModel.DrvSettings;
                result.ScreenSettings = driverModel.ScreenSettings;
            }
            return result;
        }

        /// <summary>
        /// Загрузка списка устройств из Бастиона
        /// </summary>
        /// <returns></returns>
        private List<DeviceModel> LoadModelList(out IBUnknownList unknownList)
        {
            IBUnknownList baseConfigModels = DeviceManager.LogicDeviceListByDriverID(DriverConst.DriverId);
            // The models are built from the clone that includes nested and linked devices, not
            // from the list returned by the lookup.
            IBUnknownList logicDeviceList = DeviceManager.CloneLogicDevices(
                baseConfigModels, CloneFlags.LD_INCLUDE_NESTED | CloneFlags.LD_INCLUDE_NLINKED);
            List<DeviceModel> modelList = new List<DeviceModel>(logicDeviceList.Count);

            for (int i = 0; i < logicDeviceList.Count; i++)
            {
                // Each entry becomes a root model with a null parent.
                modelList.Add(DeviceModel.Create((IBSubDevice)logicDeviceList[i], null, Core as IBCore2));
            }

            unknownList = logicDeviceList;
            // The mutex is named, so this read is serialized with SaveLocalSettingSync and with
            // any other process opening the same name.
            using (GlobalMutex mutex = new GlobalMutex(GlobalMutex.SettingsMutexName))
            {
                IntellectSettings settings = null;
                try
                {
                    mutex.WaitOne();
                    settings = LocalSettingsFactory.LoadSettings();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
                // Settings are applied after the mutex is released, since only the read touches
                // the shared store.
                ApplyLocalSettingToModels(settings, modelList);
            }

            return modelList;
        }

        /// <summary>
        /// Возвращает древовидный список информацмодулей интелекта.
        /// </summary>
        /// <param name="reload">Если true, то полностью перечитывается конфигурация из Бастиона</param>
        public List<DriverInfoModel> GetDriverInfoModels(bool reload)
        {
            lock (_configLockObj)
            {
                // The cache is filled on first use; reload disposes the old models before loading
                // fresh ones.
                if (_configModelList == null || reload)
                {
                    _configModelList?.ForEach(x => x?.Dispose());
                    _configModelList = LoadModelList(out _configDeviceUnknownList);
                }

                // A new list of info models is built on every call, so the returned list never
                // aliases the cache.
                return _configModelList.Select(x => (DriverInfoModel)DeviceInfoFactory.Create(x)).ToList();
            }
        }

        private void SaveLocalSettingSync()
        {
            using (GlobalMutex mutex = new GlobalMutex(GlobalMutex.SettingsMutexName))
            {
                try
                {
                    mutex.WaitOne();
                    // Saves the last configuration model's settings; _configModelList is read
                    // without taking _configLockObj, which SaveConfig already holds here.
                    LocalSettingsFactory.SaveSettings(GetLocalSettingsFromModels(_configModelList));
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }            
        }

        /// <summary>
        /// Перезаписывает конфигурацию в бастионе
        /// </summary>
        public void SaveConfig(List<DriverInfoModel> infoModels)
        {
            lock (_configLockObj)
            {
                // An empty or missing cache is loaded first, so the merge below always works on
                // the device manager's current tree.
                if (_configModelList == null || _configModelList.Count < 1)
                {
                    _configModelList?.ForEach(x => x?.Dispose());
                    _configModelList = LoadModelList(out _configDeviceUnknownList);
                }

                Dictionary<int, DeviceInfoModel> infoMap = new Dictionary<int, DeviceInfoModel>();
                Dictionary<int, DeviceModel> deviceMap = new Dictionary<int, DeviceModel>();
                // Both trees are indexed by positive SDN only; entries with SDN zero or less count
                // as new and get no key.
                InitSaveDeviceInfoMap(infoModels, ref infoMap);
                InitSaveDeviceModelMap(_configModelList, ref deviceMap);
                // Example: edited info is root 5 holding 7 and a new entry with Sdn 0, while the
                // cached tree is root 5 holding 7 and 9. This gives infoMap {5, 7} and deviceMap
                // {5, 7, 9}. Model 9 is removed from 5, then 5 and 7 are updated and the new entry
                // is added under 5.
                RemoveDevicesConfigTreeRecursive(_configModelList, infoMap);
                // Runs after removal, walking the edited info tree against the pruned model tree.
                ApplySettingsConfigTreeRecursive(null, infoModels, deviceMap);

                foreach (var deviceModel in _configModelList)
                {
                    // Every root is marked changed before the whole cloned list is saved; local
                    // settings are then persisted separately under the mutex.
                    deviceModel.SetChangegFlag();
                }
                DeviceManager.SaveLogicDeviceList(_configDeviceUnknownList);
                SaveLocalSettingSync();
            }
        }

        private void ApplySettingsConfigTreeRecursive(DeviceModel parent, IEnumerable<DeviceInfoModel> infoList, Dictionary<int, DeviceModel> deviceMap)
        {
            foreach (DeviceInfoModel info in infoList)
            {
                // New entries are attached under the current parent model. At top level the parent
                // is null, so model stays null and that entry's new children are dropped too.
                if (info.Sdn < 1)
                {
                    var model = parent?.AddNestedDevice(info);
                    model?.UpdateModel(info);
                    ApplySettingsConfigTreeRecursive(model, info.GetNested(), deviceMap);
                }
                else
                {
                    // Info whose Sdn is missing from deviceMap is skipped together with its whole
                    // subtree.
                    if (deviceMap.TryGetValue(info.Sdn, out var model))
                    {
                        model?.UpdateModel(info);
                        ApplySettingsConfigTreeRecursive(model, info.GetNested(), deviceMap);
                    }
                }
            }
        }

        private void RemoveDevicesConfigTreeRecursive(IEnumerable<DeviceModel> deviceModels, Dictionary<int, DeviceInfoModel> infoMap)
        {
            if (deviceModels == null)
            {
                return;
            }

            List<DeviceModel> removedDevices = new List<DeviceModel>();
            foreach (DeviceModel model in deviceModels)
            {
                // Models with SDN zero or less, and models still present in the edited info, are
                // kept and their children checked; any other model is queued for removal with its
                // subtree.
                if (model.SDN <= 0 || infoMap.TryGetValue(model.SDN, out _))
                {
                    RemoveDevicesConfigTreeRecursive(model.NestedDeviceList, infoMap);
                }
                else
                {
                    removedDevices.Add(model);                     
                }
            }
            // Removal happens after the loop so the list being enumerated is not modified during
            // iteration.
            foreach (var deviceModel in removedDevices)
            {                
                deviceModel.Parent.RemoveNestedDevice(deviceModel);
            }
        }
        private void InitSaveDeviceInfoMap(IEnumerable<DeviceInfoModel> infoList, ref Dictionary<int, DeviceInfoModel> map) {
            if (infoList == null) {
                return;
            }

            // Only positive-Sdn entries are indexed and descended into, so children of an entry
            // with Sdn zero or less never enter the map; Add throws ArgumentException on a
            // repeated Sdn.
            foreach (DeviceInfoModel info in infoList.Where(info => info.Sdn > 0)) {
                map.Add(info.Sdn, info);
                InitSaveDeviceInfoMap(info.GetNested(), ref map);
            }
        }
        private void InitSaveDeviceModelMap(IEnumerable<DeviceModel> modelList, ref Dictionary<int, DeviceModel> map)
        {
            if (modelList == null)
            {
                return;
            }

            // Same rule as the info map: only positive SDNs are indexed, and a repeated SDN
            // throws.
            foreach (DeviceModel model in modelList.Where(info => info.SDN > 0))
            {
                map.Add(model.SDN, model);
                InitSaveDeviceModelMap(model.NestedDeviceList, ref map);
            }
        }

        /// <summary>
        /// Загрузка устройств из Бастиона
        /// </summary>
        public void LoadDevices()
        {
            _deviceMap.Clear();
            
            // The working list is loaded independently of the configuration cache; its cloned list
            // is discarded because nothing is saved from the running tree.
            _workModelList = LoadModelList(out var _);

            RootDeviceList = new List<Device>(
                _workModelList.Select(x => DeviceFactory.Create(x, null, this)));
            // The map must be filled after RootDeviceList exists, since every SDN lookup below
            // goes through it.
            InitDeviceMap(RootDeviceList);
            
        }

        private void InitDeviceMap(IEnumerable<Device> devicesList)
        {
            foreach (var root in devicesList)
            {
                if (root?.NestedDeviceList?.Count > 0)
                {
                    this.InitDeviceMap(root.NestedDeviceList);
                }
                // Children are added before their parent; Add throws on a repeated SDN, leaving
                // the map partly filled.
                _deviceMap.Add(root.SDN, root );
            }
        }

        /// <summary>
        /// The current device tree is fully torn down before being rebuilt from the device manager.
        /// </summary>
        public void ReloadDevices()
        {
            this.DoneDevices();
            this.LoadDevices();
        }

        /// <summary>
        /// Информирование устройств о событии прекращения работы драйвера
        /// </summary>
        public void ExitDevices()
        {
            try
            {
                if (RootDeviceList == null)
                {
                    return;
                }

                foreach (Device device in RootDeviceList)
                {
                    device?.Exit();
                }

                // The window list is saved only in the client role, matching where the constructor
                // loaded it.
                if (!Messenger.IsDriverHost)
                {
                    OpenWindows?.Save();
                }                    
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Уничтожение устройств драйвера
        /// </summary>
        public void DoneDevices()
        {
            try
            {
                if (RootDeviceList != null)
                {
                    // All roots receive DoDone before any receives Done, so the first shutdown
                    // stage finishes everywhere before the second begins.
                    RootDeviceList.ForEach(x => x?.DoDone());
                    RootDeviceList.ForEach(x => x?.Done());
                    RootDeviceList.Clear();
                }
                _deviceMap.Clear();
                // The working models are disposed after the devices built from them.
                _workModelList?.ForEach(x => x?.Dispose());
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Синхронизация лицензий
        /// </summary>
        public void Relicense()
        {
            try
            {
                // Any failure here is swallowed without logging.
                License?.Relicense(_workModelList);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Возвращает экземпляр устройства драйвера по сдн
        /// </summary>
        /// <param name="sdn"></param>
        /// <returns></returns>
        public Device GetDeviceBySdn(int sdn)
        {
            // Returns null for an unknown SDN; each caller below handles that through an as-cast,
            // a type pattern or a null check.
            this._deviceMap.TryGetValue(sdn, out var device);
            return device;
        }

        /// <summary>
        /// Возвращает состояние открыт-закрыт(вкл-выкл) устройства драйверам по сдн
        /// </summary>
        /// <param name="sdn"></param>
        /// <returns></returns>
        public int GetDeviceStateBySdn(int sdn)
        {
            Device device = GetDeviceBySdn(sdn);
            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (device != null)
                return (int)(device.DevState);
            // A missing device reports Not. Other codes come from the DevState enum cast.
            return (int)DeviceState.Not;
        }


        public DateTime DateTimeFromString(string dateTime, string format = "d.MM.yyyy H:m:s")
        {
            try
            {
                // Parsing ignores culture, and the default format allows one-digit hours, minutes
                // and seconds; on failure the error is logged and the current local time is
                // returned instead of throwing.
                return DateTime.ParseExact(dateTime, format, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                LogException(ex);
                return DateTime.Now;
            }
        }

        public void Done()
        {
            // Devices are torn down first, then the license and GUI, and the check thread is
            // stopped and joined before Messenger is cleared.
            DoneDevices();
            License?.Dispose();
            License = null;

            _gui?.Done();
            _gui = null;
            StopCheckClient();

            Messenger = null;
        }

        /// <summary>
        /// Opens the archive only when the SDN names a camera; other devices and unknown SDNs are
        /// ignored.
        /// </summary>
        public void PlayArchive(int sdn, DateTime date)
        {
            (GetDeviceBySdn(sdn) as Camera)?.OpenArchive(date);
        }

        /// <summary>
        /// Показывает окно изображения с камеры.
        /// </summary>
        /// <param name="sdn">Сдн камеры.</param>
        /// <param name="isReaction">Является ли реакцией.</param>
        public void ShowVideo(int sdn, bool isReaction)
        {
            // Reaction-triggered video is suppressed while the configuration window is open;
            // nothing opens at all once Done has cleared the GUI.
            if (_gui == null || (isReaction && _gui.IsConfigOpen))
            {
                return;
            }

            (GetDeviceBySdn(sdn) as Camera)?.OpenLive(isReaction, true);
        }

        public void StartRecord(int sdn)
        {
            try
            {
                (GetDeviceBySdn(sdn) as Camera)?.StartRecord();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void StopRecord(int sdn)
        {
            try
            {
                (GetDeviceBySdn(sdn) as Camera)?.StopRecord();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void SetCamStateFromEvent(int sdn, string paramValue)
        {
            try
            {
                var dev = this.GetDeviceBySdn(sdn);
                if (dev != null)
                {
                    // paramValue must be JSON for CamObjState; malformed input throws and is
                    // logged, and a non-camera device ignores the parsed state.
                    CamObjState st = JsonConvert.DeserializeObject<CamObjState>(paramValue);
                    (dev as Camera)?.SetState(st.State, st.time, "ATTACH", false);
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void RecordFragment(int sdn)
        {
            (GetDeviceBySdn(sdn) as Camera)?.RecordFragment();
        }

        public void CallPtz(int sdn, int presetNum)
        {
            (GetDeviceBySdn(sdn) as Camera)?.PresetCall(presetNum);
        }
        
        public void ExecutePtzCommand(int sdn, PtzCommand cmd, int speed)
        {
            (GetDeviceBySdn(sdn) as Camera)?.ExecutePtzCommand(cmd, speed);
        }

        public void ShowPtz(int sdn)
        {
            if (GetDeviceBySdn(sdn) is Camera cam)
            {
                // The PTZ window gets a snapshot of the camera's name, input, SDN and PTZ flag.
                _gui.ShowPtz(new GuiCamInfo
                    {Name = cam.Name, Input = cam.Input, Sdn = cam.SDN, IsPtz = cam.IsPtz});
            }
        }

        public void UserActionExecute(int sdn, int action)
        {
            (GetDeviceBySdn(sdn) as Registrator)?.UserActionExecute(action);
        }

        public void ShowAll(bool visible)
        {
            try
            {
                // Cast throws if a root is not a DriverDevice; the catch logs it and the GUI's own
                // windows are then left untouched.
                foreach (DriverDevice dev in RootDeviceList.Cast<DriverDevice>())
                {
                    dev?.ShowAll(visible);
                }

                _gui.ShowAll(visible);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        public void CloseAll()
        {
            // Unlike ShowAll, there is no catch here, so a failing device or a null RootDeviceList
            // reaches the caller.
            foreach (DriverDevice dev in RootDeviceList.Cast<DriverDevice>())
            {
                dev?.CloseAll(false);
            }
            _gui.CloseAll();
        }

        public void PlayArchive(string param)
        {
            if (string.IsNullOrEmpty(param))
            {
                return;
            }
            
            // Input is an element with a time attribute and a devices child whose elements carry
            // sdn attributes. The time needs two-digit minutes and seconds, unlike
            // DateTimeFromString's default, and a bad time throws out of this method.
            XElement root = XElement.Parse(param);
            DateTime time = DateTime.ParseExact(
                root.Attribute("time")?.Value, "d.MM.yyyy H:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            foreach (XElement elem in root.Element("devices").Elements())
            {
                // Errors are handled per device, so one bad sdn is logged and the remaining
                // devices still open.
                try
                {
                    int sdn = int.Parse(elem.Attribute("sdn").Value);
                    PlayArchive(sdn, time);
                }
                catch (Exception ex)
                {
                    LogException(ex);
                }
            }
        }

        public void ShowConfig()
        {
            _gui.ShowConfig();
        }

        #region Работа с каналом драйвер-клиент
        private void StartCheckClient()
        {
            // The guard keeps a running thread from being started twice.
            if (_clientCheckTcs != null)
            {
                return;
            }
            _clientCheckThread = new Thread(CheckClientRoutine)
            {
                Name = "IntellectMsmqThread",
            };
            _clientCheckThread.SetApartmentState(ApartmentState.MTA);

            _clientCheckTcs = new CancellationTokenSource();
            // The token is the thread's start argument and is unboxed in CheckClientRoutine.
            _clientCheckThread.Start(_clientCheckTcs.Token);
        }

        private void StopCheckClient()
        {
            if (_clientCheckTcs == null)
            {
                return;
            }
       
            CancellationTokenSource tcs = this._clientCheckTcs;
            Thread thread = _clientCheckThread;

            // The fields are cleared before cancelling, so a second call returns at the guard
            // instead of touching a disposed source.
            this._clientCheckThread = null;
            this._clientCheckTcs = null;

            tcs.Cancel();
            // Join waits for the routine to leave its loop, and the source is disposed only
            // afterwards, so the token stays valid while the thread still uses it.
            thread?.Join();
            tcs.Dispose();
        }

        private void CheckClientRoutine(object state)
        {
            CancellationToken token = (CancellationToken)state;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // A lost connection is retried every cycle; root devices are notified only on
                    // a successful connect and only once devices are loaded.
                    if (!_clientHostProxy.Connected)
                    {
                        var connected = _clientHostProxy.Connect();
                        if (RootDeviceList != null && connected)
                        {
                            foreach (var device in RootDeviceList.Cast<DriverDevice>())
                            {
                                device.OnClientStarted(token);
                            }
                        }
                    }
                    // Wait(token) throws OperationCanceledException on cancel, which ends the
                    // loop. Other exceptions are logged and the loop retries, with no delay if the
                    // exception came before this line.
                    Task.Delay(5000, token).Wait(token);
                }
                catch (OperationCanceledException)
                {
                    // ignored
                    break;
                }
                catch (Exception ex)
                {
                    LogException(ex);
                }
            }
        }
        #endregion Работа с каналом драйвер-клиент
    }
}
