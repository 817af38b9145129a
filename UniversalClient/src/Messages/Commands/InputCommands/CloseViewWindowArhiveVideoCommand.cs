/*
 * Closes every archive playback for one camera when a close-archive-window command arrives. DoWork
 * reads the camera key from the command parameters, asks the context's drivers provider for the
 * camera, and calls CloseArchiveAll(false) on it; the guid and id arguments are not used. When the
 * context or the camera is missing the command does nothing, and any exception is written to the
 * event log instead of propagating.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Input.Archive;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
    class CloseViewWindowArhiveVideoCommand : InputCommandBase
    {
        public CloseViewWindowArhiveVideoCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
            : base(MessageCommands.CloseViewWindowArhiveVideo)
        {
            this.CommandParams = commandParams;
            this.Context = context;
        }

        #region Propeties
        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }        
        public IClientContext Context { get; }
        /// <summary>
        /// The lookup key depends on this flag: absent or false means CameraIndex is used, true
        /// means CameraId.
        /// </summary>
        public bool UseStringId => this.CommandParams.ValueOrDefault("UseStringId", false);
        /// <summary>
        /// Defaults to -1 when the parameter is absent, so an index lookup without it asks the
        /// provider for camera -1.
        /// </summary>
        public int CameraIndex => this.CommandParams.ValueOrDefault("CameraIndex", -1);
        public string CameraId => this.CommandParams.ValueOrDefault<string>("CameraId");
        public DriverType DriverType => CommandsHelper.GetParamValue<DriverType>(CommandParams["Driver"]);
        public string RegistratorIP => CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]);

        #endregion

        public override void DoWork(Guid guid, uint id)
        {
            try
            {
                if (Context == null)
                {
                    return;
                }
                var camera = this.UseStringId
                    ? this.Context.DriversProvider.GetCameraById(this.RegistratorIP, this.CameraId, this.DriverType)
                    : this.Context.DriversProvider.GetCameraByIndex(this.RegistratorIP, this.CameraIndex, this.DriverType);
                if (camera == null)
                {
                    return;
                }
                camera.CloseArchiveAll(false);
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }
    }
}
