/*
 * Stops live video of one camera when a close-live-window command arrives. DoWork picks the camera
 * by string id or by index, depending on UseStringId, through the context's drivers provider and
 * calls CloseLive(true) on it. A camera that cannot be found is ignored, and exceptions are logged
 * to the event log rather than thrown.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Input.Live;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
    class CloseViewWindowVideoCommand : InputCommandBase
    {
        public CloseViewWindowVideoCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
            : base(MessageCommands.CloseViewVideoWindow)
        {
            this.CommandParams = commandParams;
            this.Context = context;
        }

        #region Properties
        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }
        public IClientContext Context { get; }
        /// <summary>
        /// CameraIndex, RegistratorIP, Login and Driver are read straight from the dictionary and
        /// converted by CommandsHelper.GetParamValue, while CameraId and UseStringId are optional
        /// and read with ValueOrDefault.
        /// </summary>
        public int CameraIndex => CommandsHelper.GetParamValue<int>(CommandParams["CameraIndex"]);
        public string RegistratorIP => CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]);
        public string Login => CommandsHelper.GetParamValue<string>(CommandParams["Login"]);
        public string CameraId => this.CommandParams.ValueOrDefault<string>("CameraId");
        public DriverType DriverType => CommandsHelper.GetParamValue<DriverType>(CommandParams["Driver"]);
        public bool UseStringId => this.CommandParams.ValueOrDefault("UseStringId", false);

        #endregion

        public override void DoWork(Guid guid, uint id)
        {
            try
            {
                // Without a UseStringId parameter the flag is false, so the lookup takes the index
                // path.
                var camera = this.UseStringId
                    ? this.Context.DriversProvider.GetCameraById(this.RegistratorIP, this.CameraId, this.DriverType)
                    : this.Context.DriversProvider.GetCameraByIndex(this.RegistratorIP, this.CameraIndex, this.DriverType);
                if (camera == null)
                {
                    return;
                }
                camera.CloseLive(true);
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }
    }
}
