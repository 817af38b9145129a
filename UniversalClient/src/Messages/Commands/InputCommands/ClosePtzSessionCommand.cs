/*
 * Ends the PTZ control session of one camera. The camera is found through the drivers provider on
 * the recorder at RegistratorIP. UseStringId decides whether it is looked up by its string id or
 * by its index. Only a camera that implements IPtzCamera is acted on; any other camera, or none,
 * leaves success false. Errors are logged at Error level, and the reply echoes the recorder
 * address and reuses the incoming guid and id.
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
    internal class ClosePtzSessionCommand : Universal.Common.Messages.Commands.InputCommandBase
    {
        public ClosePtzSessionCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
        {
            Commands = MessageCommands.ClosePtzSession;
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

        public bool UseStringId
        {
            // Defaults to false, so a request without the flag looks the camera up by CameraIndex.
            get { return CommandParams.ValueOrDefault(CommandConst.UseStringId, false); }
        }

        public int CameraIndex
        {
            // Defaults to -1 when the parameter is absent; that value is passed to
            // GetCameraByIndex unchanged.
            get { return CommandParams.ValueOrDefault(CommandConst.CameraIndex, -1); }
        }

        public string CameraId
        {
            // Read only when UseStringId is true.
            get { return CommandParams.ValueOrDefault<string>(CommandConst.CameraId); }
        }

        public DriverType DriverType
        {
            get { return CommandParams[CommandConst.Driver].GetParamValue<DriverType>(); }
        }

        public MsgTypeAnswer TypeAnswer
        {
            get { return CommandParams.ValueOrDefault<MsgTypeAnswer>(CommandConst.TypeAnswer); }
        }

        /// <summary>
        /// Ends the camera's PTZ session; a TwoWay request is answered with whether it was ended.
        /// </summary>
        public override void DoWork(Guid guid, uint id)
        {
            var success = false;
            try
            {
                // Both lookups also take the recorder address and driver type, so the same index
                // or id on another recorder names a different camera.
                var camera = UseStringId
                    ? Context.DriversProvider.GetCameraById(RegistratorIP, CameraId, DriverType)
                    : Context.DriversProvider.GetCameraByIndex(RegistratorIP, CameraIndex, DriverType);
                // The type pattern rejects null and non-PTZ cameras in one test, and no exception
                // is raised for them.
                if (camera is IPtzCamera ptz)
                {
                    ptz.ClosePtzSession();
                    success = true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, EventLogEntryType.Error);
            }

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
