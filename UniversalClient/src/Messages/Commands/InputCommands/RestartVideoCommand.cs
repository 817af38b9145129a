/*
 * Restarts the live stream of a channel screen that is already showing a given camera. DoWork
 * first checks the application-wide polyscreen through App.ClientContext for the camera index and
 * registrator IP. It then searches this command's context for the first channel screen with the
 * same IP and camera index that already has a live URL. That channel gets the new StreamInfo from
 * the request and is started again; if either check fails nothing happens, and exceptions are
 * logged.
 */
using System;
using System.Linq;

using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.ChannelScreens;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Input.Live;

using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
    class RestartVideoCommand : InputCommandBase
    {
        public RestartVideoCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
            : base(MessageCommands.RestartVideo)
        {
            this.CommandParams = commandParams;
            this.Context = context;
        }

        #region Properties

        public override sealed CommandParamsDictionary<string, object> CommandParams { get; protected set; }
        public IClientContext Context { get; }
        public string RegistratorIP => CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]);
        public DriverType DriverType => CommandsHelper.GetParamValue<DriverType>(CommandParams["Driver"]);
        /// <summary>
        /// Read as nullable, but DoWork uses CameraIndex.Value, so a request without a camera index
        /// throws there and is logged.
        /// </summary>
        public int? CameraIndex => CommandsHelper.GetParamValue<int?>(CommandParams["CameraIndex"]);
        public string LiveUrl => CommandsHelper.GetParamValue<string>(CommandParams["LiveUrl"]);
        public string StreamID => CommandsHelper.GetParamValue<string>(CommandParams["StreamID"]);
        public StreamType StreamVideoType => CommandsHelper.GetParamValue<StreamType>(CommandParams["StreamVideoType"]);

        #endregion

        public override void DoWork(Guid guid, uint id)
        {
            try
            {
                if (!App.ClientContext.Polyscreen.ContainsCam(CameraIndex.Value, RegistratorIP))
                {
                    return;
                }
                var channel = Context.ChannelService.ChannelsScreens.GetValues().FirstOrDefault(chs =>
                                {
                                    // ChannelIP.Equals is an ordinal, case-sensitive match; a
                                    // screen also needs a non-null live URL, so only channels that
                                    // already had a live stream qualify for a restart.
                                    if (chs.CI.ChannelIP.Equals(RegistratorIP))
                                        if (chs.CI.CameraIndex == CameraIndex.Value)
                                            return chs.LiveStreamInfo?.Url != null;
                                    return false;
                                });
                if (channel == null)
                {
                    return; //попытка открыть канал без камеры на канале клиента
                }
                channel.SetLiveStreamInfo(new StreamInfo(StreamID, LiveUrl, StreamVideoType));
                channel.Start();
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }
    }
}
