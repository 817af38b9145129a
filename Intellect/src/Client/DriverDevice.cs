/*
 * Top device of the driver's tree: it holds driver and polyscreen settings and links the client
 * messenger to its nested registrators. Initialize enables debug output per the settings,
 * subscribes to incoming messenger messages and asks the client to apply polyscreen settings; Done
 * unsubscribes before the base shutdown walk. Each incoming command is routed by its RegistratorIP
 * to the matching nested Registrator. Listed camera commands go to one camera of that registrator,
 * and the rest are answered with archive intervals or stream data fetched through ServerSdk and
 * the camera. Client start-up, show-all and close-all requests are forwarded to the registrators
 * or sent as commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intellect.Models;
using System.Threading;
using Intellect.Messages;
using ESProm.Bastion.IKDv2;
using IntellectModels;
using Newtonsoft.Json.Linq;
using IntellectMessages.Messages;
using IntellectMessages.Messages.Commands;
using Intellect.Common;
using IntellectModels.ConfigModels;
using Intellect.Transport;
using static IntellectMessages.CommandsHelper;

namespace Intellect.Client
{
    public class DriverDevice : Device
    {
        /// <summary>
        /// The flag is read from the root's messenger on each access.
        /// </summary>
        public bool IsDriverHost
        {
            get
            {
                return Messenger.IsDriverHost; 
            }
        }
        
        /// <summary>
        /// The constructor always passes true to the base, so the whole nested tree described by
        /// the model is built.
        /// </summary>
        public DriverDevice(DriverModel model, Device parent, IntDrvClass root) : base(model, parent, root, true)
        {
            DrvSettings = model.DrvSettings;
            ScreenSettings = model.ScreenSettings;
        }

        /// <summary>
        /// The steps run in order inside one try block. If one fails, it is logged and the later
        /// steps are skipped; for example, a failed subscription means the polyscreen command is
        /// never sent.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                base.Initialize();
                Messenger.EnabledDebugConsole = DrvSettings.EnabledDebugMsg;
                // This handler must be removed again in Done, which does so before shutting down
                // the children.
                Messenger.Sender.OnMsgEvent += Instance_InputMessageEvent;
                SendApplyPolyscreenSettings();
            }
            catch (Exception e)
            {
                Utils.SendDebugMessage($"{e.Message}\n{e.StackTrace}\n{e.InnerException}");
            }
        }

        /// <summary>
        /// Unsubscribing first means no incoming message is dispatched to registrators while the
        /// base walk shuts them down.
        /// </summary>
        public override void Done()
        {
            Messenger.Sender.OnMsgEvent -= Instance_InputMessageEvent;
            base.Done();
        }
        /// <summary>
        /// These settings come from the model at construction and are read in Initialize for the
        /// debug console flag.
        /// </summary>
        public DriverSettings DrvSettings { get; }

        public PolyscreenSettings ScreenSettings { get; }

        /// <summary>
        /// The command names the settings file path and driver type taken from DriverConst. The
        /// result of the async send is not awaited here.
        /// </summary>
        public void SendApplyPolyscreenSettings()
        {
            Messenger.Sender.SendCommandAsync(
                new ApplyPolyscreenSettingsCommand()
                {
                    SettingsFile = DriverConst.SplSrcFilePath,
                    Driver = DriverConst.DriverType
                });
        }

        #region CommandsFromClient

        /// <summary>
        /// For commands in this list, the CameraIndex parameter is parsed and the message is handed
        /// to that camera instead of to the registrator.
        /// </summary>
        private static readonly List<Commands> CameraEventList = new List<Commands> { Commands.ArchiveWindowCloseInfo, Commands.LiveWindowCloseInfo, Commands.RestartArchiveVideo };

        /// <summary>
        /// Handles each message raised by the messenger's sender. Messages without a RegistratorIP,
        /// or whose address matches no nested registrator's HostName, are ignored. Any exception,
        /// including a missing or non-numeric CameraIndex, is caught and discarded.
        /// </summary>
        private void Instance_InputMessageEvent(OutputMessage inputMessage)
        {
            try
            {
                string ip = null;
                if (inputMessage.Command.CommandParams.ContainsKey("RegistratorIP"))
                    ip = inputMessage.Command.CommandParams["RegistratorIP"]?.ToString();
                if (string.IsNullOrEmpty(ip)) return;
                // Only direct children are searched, with a case-insensitive comparison. If
                // several registrators share a host name, the first one wins.
                var registrator = Enumerable.Where(NestedDeviceList, x => x is Registrator).Cast<Registrator>()
                    .FirstOrDefault(x => string.Equals(x.HostName, ip, StringComparison.OrdinalIgnoreCase));
                if (registrator == null) return;

                if (CameraEventList.Contains(inputMessage.Command.Commands))
                {
                    // Example: a CameraIndex of "3" is parsed to 3 and looked up with GetUsedCam.
                    // A null camera ends handling silently.
                    int camIdx = int.Parse(inputMessage.Command.CommandParams["CameraIndex"].ToString());
                    var cam = registrator.GetUsedCam(camIdx);
                    if (cam == null) return;
                    ProcessCameraMessage(inputMessage.Command, cam);
                }
                else
                {
                    ProcessDvrMessage(inputMessage.Command, registrator);
                }
            }
            catch (Exception)
            {

            }

        }


        /// <summary>
        /// Stores or forgets the position and size of a closed window in the root's OpenWindows,
        /// keyed by registrator address, camera input and window type. With RememberWindow false
        /// the stored entry is removed; otherwise a new StoredWindow is added. Commands with no
        /// case here have no effect.
        /// </summary>
        private void ProcessCameraMessage(OutputCommandBase command, Camera cam)
        {
            switch (command.Commands)
            {
                case Commands.LiveWindowCloseInfo:
                    // The cast relies on the command value matching the concrete command type. An
                    // InvalidCastException would be caught by Instance_InputMessageEvent.
                    LiveWindowCloseInfoCommand live = (LiveWindowCloseInfoCommand)command;
                    if (!live.RememberWindow)
                    {
                        Root?.OpenWindows.Remove(live.RegistratorIP, cam.Input, StoredWindowType.Live);
                        break;
                    }
                    // A live window records the current local time, while an archive window
                    // records the Time carried by the command. Coordinates and sizes are cast to
                    // int.
                    var windowLive = new StoredWindow()
                    {
                        CameraIndex = live.CameraIndex.Value,
                        Type = StoredWindowType.Live,
                        Height = (int)live.Height,
                        Width = (int)live.Width,
                        Time = DateTime.Now,
                        Top = (int)live.CoordinateY,
                        Left = (int)live.CoordinateX,
                    };
                    Root?.OpenWindows.Add(live.RegistratorIP, cam.Input, windowLive);
                    break;
                case Commands.ArchiveWindowCloseInfo:
                    ArchiveWindowCloseInfoCommand archive = (ArchiveWindowCloseInfoCommand)command;
                    if (!archive.RememberWindow)
                    {
                        Root?.OpenWindows.Remove(archive.RegistratorIP, cam.Input, StoredWindowType.Archive);
                        break;
                    }
                    var windowArch = new StoredWindow()
                    {
                        CameraIndex = archive.CameraIndex.Value,
                        Type = StoredWindowType.Archive,
                        Time = archive.Time,
                        Height = (int)archive.Height,
                        Width = (int)archive.Width,
                        Top = (int)archive.CoordinateY,
                        Left = (int)archive.CoordinateX,
                    };
                    Root?.OpenWindows.Add(archive.RegistratorIP, cam.Input, windowArch);
                    break;
            }
        }

        /// <summary>
        /// Answers registrator-level queries by calling ServerSdk with the registrator's host, port
        /// and credentials. The reply command carries the same registrator address and camera
        /// index, and the window index where the query has one.
        /// </summary>
        private void ProcessDvrMessage(CommandBase command, Registrator dvr)
        {
            switch (command.Commands)
            {
                case Commands.GetArchiveIntervals:
                    var archIntervalList = new List<ArchiveInterval>();
                    // For an inactive registrator, a GetArchiveIntervals query gets no reply at
                    // all.
                    if (!dvr.IsActive)
                        break;
                    var cmd = command as GetArchiveIntervalsCommand;
                    var intervals = ServerSdk.GetArchiveIntervals(dvr.HostName, dvr.Port, dvr.Login, dvr.Password, cmd.CameraIndex.Value, cmd.StartTime.Value);
                    if (intervals != null)
                        foreach (var interval in intervals)
                        {
                            // Each returned ArchiveRecords block contributes all of its records,
                            // so intervals from every block end up flattened into one list.
                            archIntervalList.AddRange(interval.records.Select(rec => new ArchiveInterval { StartTime = rec.StarTime, EndTime = rec.EndTime }));
                        }

                    string records = null;
                    // An empty result is sent as a null ArchiveIntervalsList rather than as
                    // serialized XML for an empty list.
                    if (archIntervalList.Any())
                        records = XmlHelper.SerializeObject<List<ArchiveInterval>>(archIntervalList);

                    this.Messenger.Sender.SendCommandAsync(new SetArchiveIntervalsCommand()
                    {
                        CommandType = CommandType.COMMAND,
                        RegistratorIP = dvr.HostName,
                        Driver = DriverConst.DriverType,
                        ArchiveIntervalsList = records,
                        CameraIndex = cmd.CameraIndex,
                        WindowIndex = cmd.WindowIndex,
                    });
                    break;
                case Commands.QueryRestartArchiveVideo:
                    var archIntervalList2 = new List<ArchiveInterval>();
                    var cmd2 = command as QueryRestartArchiveVideoCommand;

                    var cam = dvr.GetUsedCam(cmd2.CameraIndex.Value);
                    // A missing camera ends handling with no reply to the client.
                    if (cam == null)
                        return;
                    var intervals2 = ServerSdk.GetArchiveIntervals(dvr.HostName, dvr.Port, dvr.Login, dvr.Password, cmd2.CameraIndex.Value, cmd2.StartTime.Value);
                    if (intervals2 != null)
                        foreach (var interval in intervals2)
                        {
                            archIntervalList2.AddRange(interval.records.Select(rec => new ArchiveInterval { StartTime = rec.StarTime, EndTime = rec.EndTime }));
                        }
                    var stream = cam.GetArchiveStream(cmd2.StartTime.Value);
                    // When the server reports no archive records for the requested day, the stream
                    // URL is cleared. The client then receives a restart command without a URL.
                    if (!archIntervalList2.Any())
                        stream.Url = null;
                    this.Messenger.Sender.SendCommandAsync(new RestartArchiveVideoCommand()
                    {
                        CommandType = CommandType.COMMAND,
                        RegistratorIP = dvr.HostName,
                        Driver = DriverConst.DriverType,
                        StreamID = "",
                        StreamVideoType = stream.Type,
                        Url = stream.Url,
                        CameraIndex = cmd2.CameraIndex,
                        WindowIndex = cmd2.WindowIndex.Value,
                        StartTime = cmd2.StartTime
                    });
                    break;
                // A live restart is answered only when the camera exists; otherwise nothing is
                // sent.
                case Commands.QueryRestartVideo:

                    var cmd3 = command as QueryRestartVideoCommand;
                    var liveCam = dvr.GetUsedCam(cmd3.CameraIndex.Value);
                    if (liveCam != null)
                    {
                        var innerStream = liveCam.GetLiveStream();
                        this.Messenger.Sender.SendCommandAsync(new RestartVideoCommand()
                        {
                            CommandType = CommandType.COMMAND,
                            RegistratorIP = dvr.HostName,
                            Driver = DriverConst.DriverType,
                            StreamID = innerStream.StreamID,
                            StreamVideoType = innerStream.Type,
                            LiveUrl = innerStream.Url,                            
                            CameraIndex = cmd3.CameraIndex,
                        });
                    }

                    break;
            }
        }
        #endregion

        #region WorkWithClient

        /// <summary>
        /// Calls OnClientStarted on each active direct registrator in turn. A failure in one
        /// registrator is logged and the loop moves on to the next. Cancellation passes the inner
        /// exception filter and is rethrown by the outer catch, so the caller sees it.
        /// </summary>
        public void OnClientStarted(CancellationToken token)
        {
            try
            {
                var listRegistrators = this.NestedDeviceList.Where(x=>x is Registrator && x.IsActive).Cast<Registrator>();
                foreach (var registrator in listRegistrators)
                {
                    try
                    {
                        registrator.OnClientStarted(token);
                    }
                    catch (Exception e) when (!(e is OperationCanceledException))
                    {
                        Utils.SendDebugMessage($"{e.Message}\n{e.StackTrace}\n{e.InnerException}");
                    }
                }
            }
            catch(OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Utils.SendDebugMessage($"{e.Message}\n{e.StackTrace}\n{e.InnerException}");
            }
        }

        /// <summary>
        /// Asks the client asynchronously to show or hide all driver windows.
        /// </summary>
        public void ShowAll(bool visible)
        {            
            this.Messenger.Sender.SendCommandAsync(new ShowWindowsDriverCommand { TypeAnswer = MsgTypeAnswer.Async, Visible = visible, Driver = DriverConst.DriverType });
        }

        /// <summary>
        /// When windows are not to be remembered, stored window entries are cleared first. The
        /// close command is then sent synchronously, waiting for a ResponseCommand with a timeout
        /// argument of 10000 and no cancellation token.
        /// </summary>
        public void CloseAll(bool rememberWindows)
        {
            if (!rememberWindows)
            {
                Root?.OpenWindows?.RemoveAll();
            }

            this.Messenger.Sender.SendCommandSync<ResponseCommand>(new CloseAllDriverWindowsCommand { TypeAnswer = MsgTypeAnswer.Sync, RememberWindows = rememberWindows, Driver = DriverConst.DriverType}, default(CancellationToken), 10000);
        }

        #endregion
    }
}
