/*
 * Bridges the driver core and an external GUI host process. Outgoing commands (show or close
 * camera views, show PTZ control, open configuration) are serialized to JSON and sent as
 * DataPackage messages through GuiHostProxy. Incoming host requests are dispatched by message type
 * to handlers that answer with a ServerResponse carrying the request's HostMsgId. Init connects
 * the proxy and subscribes the handlers, and Done unsubscribes and disconnects. Opening
 * configuration takes a device lock from the core's LockManager and stores its id in _lockId; the
 * lock is released on CloseConfig, when the host closes, or when the open request cannot be sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Fors.Bastion.Com;
using Intellect.Client;
using Intellect.Common;
using IntellectModels;
using IntellectModels.ConfigModels;
using Newtonsoft.Json;

namespace Intellect.Gui
{
    /// <summary>
    /// Драйвер графического интерфейса 
    /// </summary>
    public class DrvGui
    {
        #region private members

        /// <summary>
        /// Ссылка на драйвер
        /// </summary>
        private readonly IntDrvClass _intDrv;

        /// <summary>
        /// Флаг инициализации
        /// </summary>
        private bool _init;


        #endregion
        /// <summary>
        /// Connection to the GUI host; it is created in the constructor but not connected until
        /// Init.
        /// </summary>
        public GuiHostProxy HostProxy { get; private set; }
        public DrvGui(IntDrvClass intDrv)
        {
            _intDrv = intDrv;
            HostProxy = new GuiHostProxy();
        }

        /// <summary>
        /// Id of the device lock taken by ShowConfig; -1 means no lock was recorded, and
        /// FreeConfigLock then skips the unlock.
        /// </summary>
        private int _lockId = -1;

        /// <summary>
        /// Инициализирует графический интерфейс
        /// </summary>
        public void Init()
        {
            // Guard that makes repeated Init calls no-ops, so the proxy is connected and each
            // handler subscribed once.
            if (_init)
                return;
            HostProxy.ConnectToHost();
            HostProxy.OnMsg += GuiProxyOnMsg;
            HostProxy.OnHostClosed += HostProxyOnClosed;
            _init = true;
        }

        /// <summary>
        /// Runs when the host process goes away and releases the configuration lock so the devices
        /// do not stay locked with no editor open; exceptions are logged and not rethrown out of
        /// the event.
        /// </summary>
        private void HostProxyOnClosed(object sender, EventArgs e)
        {
            try
            {
                FreeConfigLock();
            }
            catch (Exception ex)
            {
                Common.Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException);
            }
        }

        /// <summary>
        /// Завершает работу графического интерфейса
        /// </summary>
        public void Done()
        {
            // Done does nothing before Init; it detaches both handlers before it disconnects the
            // proxy.
            if (!_init)
                return;
            HostProxy.OnMsg -= GuiProxyOnMsg;
            HostProxy.OnHostClosed -= HostProxyOnClosed;
            HostProxy.DisconnectFromHost(false);
        }
        /// <summary>
        /// True from the start of ShowConfig until FreeConfigLock runs; it stops a second
        /// configuration window from being requested.
        /// </summary>
        public bool IsConfigOpen { get; private set; }
        #region public API

        /// <summary>
        /// Инициализирует вывод всех камер
        /// </summary>
        /// <param name="visible"></param>
        public void ShowAll(bool visible)
        {
            // The visibility flag travels as JSON in Message.Data.
            var command = new ShowAllCommandInfo { Visible = visible };
            HostProxy.SendMsg(new DataPackage { Type = PackageType.Cmd, Msg = new Message { Type = GuiMessageType.ShowAll, Data = JsonConvert.SerializeObject(command) } });
        }
        /// <summary>
        /// Закрывает вывод всех камер
        /// </summary>
        public void CloseAll()
        {
            // No payload: CloseAll carries only the message type.
            HostProxy.SendMsg(new DataPackage { Type = PackageType.Cmd, Msg = new Message { Type = GuiMessageType.CloseAll } });
        }

        /// <summary>
        /// Инициирует показ управления PTZ камерой
        /// </summary>
        /// <param name="guiCam"></param>
        public void ShowPtz(GuiCamInfo guiCam)
        {
            // The core's main window handle is sent together with the camera in one JSON payload.
            var msg = new PtzViewInfo { Handle = (IntPtr)((IBCore)_intDrv.Core).AppEnviron.MainWnd, Camera = guiCam };
            HostProxy.SendMsg(new DataPackage { Type = PackageType.Cmd, Msg = new Message { Type = GuiMessageType.ShowPtz, Data = JsonConvert.SerializeObject(msg) } });
        }
        /// <summary>
        /// Показа конфигурации драйвера
        /// </summary>
        public void ShowConfig()
        {
            // Reentry guard: while a configuration session is open, further calls return at once.
            if (IsConfigOpen)
                return;
            try
            {
                // Set before locking, so the flag is already true if locking or sending throws;
                // FreeConfigLock below clears it in those cases.
                IsConfigOpen = true;
                // A failed lock does not abort: the user sees the error box from
                // ConfigLockDevices, and the window still opens with EditedMode false.
                var isEditedModes = ConfigLockDevices(out _lockId);
                var info = new WindowInfo { Handle = (IntPtr)((IBCore)_intDrv.Core).AppEnviron.MainWnd, EditedMode = isEditedModes };
                // After a successful send the method returns and the lock stays held until
                // CloseConfig or host closure; a failed send or any exception falls through to
                // FreeConfigLock.
                if (HostProxy.SendMsg(new DataPackage { Type = PackageType.Cmd, Msg = new Message { Type = GuiMessageType.ShowConfig, Data = JsonConvert.SerializeObject(info) } }))
                    return;
            }
            catch (Exception ex)
            {
                Common.Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException);
            }
            FreeConfigLock();
        }

        /// <summary>
        /// Asks the core's LockManager to lock devices for this driver. On failure it shows the
        /// returned message in an error box with ServiceNotification, then returns the lock result.
        /// </summary>
        private bool ConfigLockDevices(out int lockId)
        {
            var sysMessage = "";
            var retVal = _intDrv.Core.LockManager.LockDevices(DriverConst.DriverId, out lockId, out sysMessage);
            if (!retVal)
                MessageBox.Show(sysMessage, DriverConst.DriverName, MessageBoxButton.OK,
                            MessageBoxImage.Error, MessageBoxResult.OK,
                            MessageBoxOptions.ServiceNotification);
            return retVal;
        }

        private void ConfigUnlockDevices(int lockId)
        {
            // The null-conditional skips the unlock when the core is null.
            _intDrv.Core?.LockManager.Unlock(lockId);
        }

        /// <summary>
        /// Clears the open flag and releases the recorded lock id if there is one; it is reached
        /// from a failed ShowConfig, a CloseConfig message and host closure.
        /// </summary>
        private void FreeConfigLock()
        {
            IsConfigOpen = false;
            if (_lockId != -1)
                ConfigUnlockDevices(_lockId);
        }

        /// <summary>
        /// Обработка запроса на передачу конфигурации драйвера
        /// </summary>
        /// <param name="pack"></param>
        private void ProcessGetConfigMsg(DataPackage pack)
        {
            try
            {
                // The request's Result flag is passed to GetDriverInfoModels inverted, so a
                // request with Result true passes false.
                var regs = _intDrv.GetDriverInfoModels(!pack.Msg.Result);
                var data = JsonConvert.SerializeObject(new ConfigInfoModel { DriverInfoModels = regs });
                // The reply echoes HostMsgId so the host can match it to its request.
                HostProxy.SendMsg(new DataPackage { Type = PackageType.ServerResponse, HostMsgId = pack.HostMsgId, Msg = new Message { Type = GuiMessageType.GetConfig, Data = data, Result = true } });
            }
            catch (Exception ex)
            {
                // Failures are reported as an Error message whose Data holds the exception text
                // and stack trace, still addressed to the request's HostMsgId.
                HostProxy.SendMsg(new DataPackage { Type = PackageType.ServerResponse, HostMsgId = pack.HostMsgId, Msg = new Message { Type = GuiMessageType.Error, Data = ex.Message + ex.StackTrace, Result = true } });
            }
        }
        /// <summary>
        /// Обработка запроса на получения данных о конкретном регистраторе
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private static RegistratorInfo GetRegistratorInfo(RegistratorInfo info)
        {
            try
            {
                List<CamInfo> cams = null;
                // Cameras are queried only when the connection check succeeds; otherwise cams
                // stays null and the reply's AvailableCams is null.
                var connected = ServerSdk.CheckServerConnected(info.HostName, info.Port, info.Login, info.Password);
                if (connected)
                    cams = ServerSdk.GetServerCams(info.HostName, info.Port, info.Login, info.Password);
                // Null entries from the SDK are dropped before they are mapped to the GUI camera
                // shape.
                var guiCams = cams?.Where(x => x != null).Select(x => new GuiCamInfo
                {
                    Input = x.Input,
                    Name = x.Name,
                    Connected = x.Connected,
                    Enabled = x.Enabled
                }).ToList();
                // Builds a new object that copies the request's identity and credentials and adds
                // live status: State is Ok when connected and Critical otherwise.
                return new RegistratorInfo
                {
                    HostName = info.HostName,
                    Password = info.Password,
                    Login = info.Login,
                    Connected = connected,
                    State = connected ? RegistratorState.Ok : RegistratorState.Critical,
                    Port = info.Port,
                    Name = info.Name,
                    Sdn = info.Sdn,
                    AvailableCams = guiCams,
                    IsActive = info.IsActive
                };

            }
            catch (OperationCanceledException)
            {
            }
            // Reached only after an OperationCanceledException, and the caller then serializes
            // null. Other exceptions propagate to the caller, which turns them into an Error
            // reply.
            return null;
        }
        /// <summary>
        /// Обработка запроса на передачу информации о регистраторе
        /// </summary>
        /// <param name="pack"></param>
        private void ProcessGetRegistratorInfoMsg(DataPackage pack)
        {
            try
            {
                
                var info = JsonConvert.DeserializeObject<RegistratorInfo>(pack.Msg.Data);
                // The host name is validated with CheckIp before any network call; a bad value
                // becomes a FormatException and so an Error reply.
                if (!Common.Utils.CheckIp(info.HostName))
                {
                    throw new FormatException("Неверный формат IP адреса" + info.HostName);
                }
                var data = JsonConvert.SerializeObject(GetRegistratorInfo(info));
                HostProxy.SendMsg(new DataPackage { HostMsgId = pack.HostMsgId, Type = PackageType.ServerResponse, Msg = new Message { Type = GuiMessageType.GetRegistratorInfo, Data = data } });
            }
            catch (Exception ex)
            {
                HostProxy.SendMsg(new DataPackage { Type = PackageType.ServerResponse, HostMsgId = pack.HostMsgId, Msg = new Message { Type = GuiMessageType.Error, Data = ex.Message + ex.StackTrace, Result = true } });
            }
        }

        /// <summary>
        /// Обработка запроса на сохранения конфигурации драйвера
        /// </summary>
        /// <param name="pack"></param>
        private void ProcessSaveConfigMsg(DataPackage pack)
        {
            try
            {
                // Saves what the host sent, then reads the models back from the driver with false
                // and returns them, so the reply reflects the driver's stored state.
                var regs = JsonConvert.DeserializeObject<ConfigInfoModel>(pack.Msg.Data);
                _intDrv.SaveConfig(regs.DriverInfoModels);
                var data = JsonConvert.SerializeObject(new ConfigInfoModel { DriverInfoModels = _intDrv.GetDriverInfoModels(false) });
                HostProxy.SendMsg(new DataPackage { Type = PackageType.ServerResponse, HostMsgId = pack.HostMsgId, Msg = new Message { Type = GuiMessageType.SaveConfig, Data = data, Result = true } });
            }
            catch (Exception ex)
            {
                // Save failures are also written to the debug log before the Error reply is sent.
                Common.Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException);
                HostProxy.SendMsg(new DataPackage { Type = PackageType.ServerResponse, HostMsgId = pack.HostMsgId, Msg = new Message { Type = GuiMessageType.Error, Data = ex.Message + ex.StackTrace, Result = true } });
            }
        }
        /// <summary>
        /// Обработка запроса передвижения камеры на пресет
        /// </summary>
        /// <param name="pack"></param>
        private void ProcessCallPtzPreset(DataPackage pack)
        {
            try
            {
                var msg = JsonConvert.DeserializeObject<PtzPresetCommandInfo>(pack.Msg.Data);
                // Once CallPtz returns without throwing, the deserialized command is echoed back
                // as the reply.
                _intDrv.CallPtz(msg.Sdn, msg.Preset);
                var data = JsonConvert.SerializeObject(msg);
                HostProxy.SendMsg(new DataPackage { HostMsgId = pack.HostMsgId, Type = PackageType.ServerResponse, Msg = new Message { Type = GuiMessageType.CallPtz, Data = data } });
            }
            catch (Exception ex)
            {
                HostProxy.SendMsg(new DataPackage { Type = PackageType.ServerResponse, HostMsgId = pack.HostMsgId, Msg = new Message { Type = GuiMessageType.Error, Data = ex.Message + ex.StackTrace, Result = true } });
            }
        }
        /// <summary>
        /// Handles a PTZ movement command: it deserializes Sdn, Cmd and Speed, runs the command on
        /// the driver and echoes it as the reply; failures become an Error reply.
        /// </summary>
        private void ProcessPtzCmd(DataPackage pack)
        {
            try
            {
                var msg = JsonConvert.DeserializeObject<PtzCommandInfo>(pack.Msg.Data);
                _intDrv.ExecutePtzCommand(msg.Sdn, msg.Cmd, msg.Speed);
                var data = JsonConvert.SerializeObject(msg);
                HostProxy.SendMsg(new DataPackage { HostMsgId = pack.HostMsgId, Type = PackageType.ServerResponse, Msg = new Message { Type = GuiMessageType.PtzCmd, Data = data } });
            }
            catch (Exception ex)
            {
                HostProxy.SendMsg(new DataPackage { Type = PackageType.ServerResponse, HostMsgId = pack.HostMsgId, Msg = new Message { Type = GuiMessageType.Error, Data = ex.Message + ex.StackTrace, Result = true } });
            }
        }

        private void GuiProxyOnMsg(object sender, DataPackage pack)
        {
            // Each incoming package is handled on a thread-pool task, so the event handler returns
            // at once and several requests may run concurrently against the driver and HostProxy.
            Task.Run(() =>
            {
                try
                {
                    switch (pack.Msg.Type)
                    {
                        case GuiMessageType.GetRegistratorInfo:
                            ProcessGetRegistratorInfoMsg(pack);
                            break;
                        case GuiMessageType.GetConfig:
                            ProcessGetConfigMsg(pack);
                            break;
                        case GuiMessageType.SaveConfig:
                            ProcessSaveConfigMsg(pack);
                            break;
                        // CloseConfig gets no reply; it only releases the configuration lock.
                        case GuiMessageType.CloseConfig:
                            FreeConfigLock();
                            break;
                        case GuiMessageType.PtzCmd:
                            ProcessPtzCmd(pack);
                            break;
                        case GuiMessageType.CallPtz:
                            ProcessCallPtzPreset(pack);
                            break;
                        case GuiMessageType.RecognizeServerInfo:
                            ProcessRecognizeServerInfo(pack);
                            break;
                        // UpdateConfig, Info and Error are accepted without action or reply; any
                        // other type falls through the switch the same way.
                        case GuiMessageType.UpdateConfig:
                            break;
                        case GuiMessageType.Info:
                            break;
                        case GuiMessageType.Error:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions escaping a handler, such as from a null Msg, are logged with the
                    // message data appended, because the task is never awaited.
                    Common.Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException + pack?.Msg?.Data);
                }
            });
        }

        /// <summary>
        /// Checks whether a recognition server is reachable: it validates the host as an IP
        /// address, probes host and port, and replies with only Connected and HostName set.
        /// </summary>
        private void ProcessRecognizeServerInfo(DataPackage pack)
        {
            try
            {
                var recServerInfo = JsonConvert.DeserializeObject<RecognizeServerInfo>(pack.Msg.Data);
                if (!Common.Utils.CheckIp(recServerInfo.HostName))
                {
                    throw new FormatException("Неверный форма IP адреса" + recServerInfo.HostName);
                }
                var connected = RecognizeServer.CheckServer(recServerInfo.HostName, recServerInfo.Port);
                var info = JsonConvert.SerializeObject(new RecognizeServerInfo { Connected = connected, HostName = recServerInfo.HostName });
                HostProxy.SendMsg(new DataPackage { HostMsgId = pack.HostMsgId, Type = PackageType.ServerResponse, Msg = new Message { Type = GuiMessageType.RecognizeServerInfo, Data = info } });
            }
            catch (Exception ex)
            {
                HostProxy.SendMsg(new DataPackage { Type = PackageType.ServerResponse, HostMsgId = pack.HostMsgId, Msg = new Message { Type = GuiMessageType.Error, Data = ex.Message + ex.StackTrace, Result = true } });
            }
        }
        #endregion
    }
}
