/*
 * Sends one pan/tilt/zoom movement to a single camera. The camera is found as for closing a PTZ
 * session: by string id when UseStringId is set, otherwise by index, on the recorder at
 * RegistratorIP for DriverType. The PtzCommand value and speed go to the camera only if it
 * implements IPtzCamera. Failures are logged at Error level and never rethrown. When the request
 * is TwoWay, the reply is sent even after a failure, and it carries the result, the recorder
 * address and the incoming guid and id.
 */
using System;
using System.Diagnostics;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
    internal class ExecutePtzCommand : Universal.Common.Messages.Commands.InputCommandBase
    {
        public ExecutePtzCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
        {
            Commands = MessageCommands.ExecutePtzCommand;
            CommandType = MessageCommandType.Self;
            CommandParams = commandParams;
            Context = context;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public IClientContext Context { get; }

        public string RegistratorIP
        {
            get { return CommandParams[CommandConst.RegistratorIp].GetParamValue<string>(); }
        }

        public int Speed
        {
            // Passed to the camera unchanged; no range is checked here.
            get { return CommandParams[CommandConst.Speed].GetParamValue<int>(); }
        }

        public PtzCommand PtzControl
        {
            get { return CommandParams[CommandConst.PtzControl].GetParamValue<PtzCommand>(); }
        }

        public DriverType DriverType
        {
            get { return CommandParams[CommandConst.Driver].GetParamValue<DriverType>(); }
        }

        public MsgTypeAnswer TypeAnswer
        {
            get { return CommandParams.ValueOrDefault<MsgTypeAnswer>(CommandConst.TypeAnswer); }
        }

        public bool UseStringId
        {
            get { return CommandParams.ValueOrDefault(CommandConst.UseStringId, false); }
        }

        public int CameraIndex
        {
            // Defaults to -1 when the parameter is missing, as in the other camera commands.
            get { return CommandParams.ValueOrDefault(CommandConst.CameraIndex, -1); }
        }

        public string CameraId
        {
            get { return CommandParams.ValueOrDefault<string>(CommandConst.CameraId); }
        }

        /// <summary>
        /// Moves the camera if it has PTZ (the driver opens its session on the first move); a
        /// TwoWay request is answered with whether the move was handed on.
        /// </summary>
        public override void DoWork(Guid guid, uint id)
        {
            var success = false;
            try
            {
                // PtzControl and Speed are read only after the camera is found and are still
                // inside the try, so a fault reading them is logged like a lookup failure.
                var camera = UseStringId
                    ? Context.DriversProvider.GetCameraById(RegistratorIP, CameraId, DriverType)
                    : Context.DriversProvider.GetCameraByIndex(RegistratorIP, CameraIndex, DriverType);
                if (camera is IPtzCamera ptz)
                {
                    ptz.ExecutePtzCommand(PtzControl, Speed);
                    // success means the move was handed to the camera without throwing, not that
                    // the camera finished moving.
                    success = true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, EventLogEntryType.Error);
            }

            // OneWay and other answer types get no reply, even on failure.
            if (TypeAnswer == MsgTypeAnswer.TwoWay)
                Context?.Messager.SendCommand(new ResponseCommand
                {
                    Result = success,
                    CommandType = MessageCommandType.Self,
                    RegistratorIP = RegistratorIP,
                    TypeAnswer = MsgTypeAnswer.TwoWay
                }, guid, id, DriverType);
        }
    }
}
