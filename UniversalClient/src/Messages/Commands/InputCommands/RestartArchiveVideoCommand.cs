/*
 * Restarts the archive stream shown for one camera in a given window. DoWork finds the camera by
 * string id or index and wraps StreamID, Url and StreamVideoType in a StreamInfo. It passes that,
 * with the window index and start time, to the Camera's ArchiveStreamRestart. A missing camera
 * ends the command silently, and any exception is written to the event log.
 */
using System;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Input.Archive;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
    /// <summary>
    /// Команда перезапуска потока архива (ver 2.0)
    /// </summary>
    class RestartArchiveVideoCommand : InputCommandBase
    {
        public RestartArchiveVideoCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
            : base(MessageCommands.RestartArchiveVideo)
        {
            this.CommandParams = commandParams;
            this.Context = context;
        }

        #region Properties

        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }
        public IClientContext Context { get; }
        public string RegistratorIP => CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]);
        public string Url => CommandsHelper.GetParamValue<string>(CommandParams["Url"]);
        public string StreamID => CommandsHelper.GetParamValue<string>(CommandParams["StreamID"]);
        public DriverType DriverType => CommandsHelper.GetParamValue<DriverType>(CommandParams["Driver"]);
        public StreamType StreamVideoType => CommandsHelper.GetParamValue<StreamType>(CommandParams["StreamVideoType"]);
        /// <summary>
        /// WindowIndex and StartTime are nullable here, but DoWork casts them to plain values, so
        /// both must be present; a null one throws on the cast and is logged by the catch.
        /// </summary>
        public int? WindowIndex => CommandsHelper.GetParamValue<int?>(CommandParams["WindowIndex"]);
        public DateTime? StartTime => CommandsHelper.GetParamValue<DateTime?>(CommandParams["StartTime"]);
        /// <summary>
        /// CameraIndex and UseStringId default to -1 and false, so a request without them looks the
        /// camera up by index -1.
        /// </summary>
        public int CameraIndex => this.CommandParams.ValueOrDefault("CameraIndex", -1);
        public string CameraId => this.CommandParams.ValueOrDefault<string>("CameraId");
        public bool UseStringId => this.CommandParams.ValueOrDefault("UseStringId", false);
        
        #endregion

        public override void DoWork(Guid guid, uint id)
        {
            try
            {
                var camera = this.UseStringId
                    ? this.Context.DriversProvider.GetCameraById(this.RegistratorIP, this.CameraId, this.DriverType)
                    : this.Context.DriversProvider.GetCameraByIndex(this.RegistratorIP, this.CameraIndex, this.DriverType);
                if (camera == null)
                {
                    return;
                }
                // The StreamInfo is built from the request only after the camera is found, so
                // nothing is created for an unknown camera.
                var streamInfo = new StreamInfo(StreamID, Url, StreamVideoType);
                (camera as Camera).ArchiveStreamRestart(streamInfo, (int)WindowIndex, (DateTime)StartTime);
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }
    }
}
