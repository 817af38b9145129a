/*
 * Shows or hides the signal-lost message on one camera's live window. DoWork first asks the
 * polyscreen whether it holds the camera at CameraIndex on RegistratorIP, and stops if it does
 * not. Only then is the camera looked up, by string id or by index, and its live window told
 * IsSignalLost. All parameters are read with ValueOrDefault, and there is no try/catch, so
 * exceptions reach the caller.
 */
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;

namespace UniversalClient.Messages.Commands.InputCommands
{
    internal class SetSignalLostWindowCommand : Universal.Common.Messages.Commands.InputCommandBase
    {
        public SetSignalLostWindowCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
        {
            Commands = MessageCommands.SetSignalLostWindow;
            CommandType = MessageCommandType.Input;
            CommandParams = commandParams;
            Context = context;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public IClientContext Context { get; }

        public string RegistratorIP => CommandParams.ValueOrDefault<string>(CommandConst.RegistratorIp);

        public DriverType DriverType => CommandParams.ValueOrDefault<DriverType>(CommandConst.Driver);

        public bool IsSignalLost => CommandParams.ValueOrDefault<bool>(CommandConst.IsSignalLost);

        public int CameraIndex => CommandParams.ValueOrDefault(CommandConst.CameraIndex, -1);

        public string CameraId => CommandParams.ValueOrDefault<string>(CommandConst.CameraId);

        public bool UseStringId => CommandParams.ValueOrDefault(CommandConst.UseStringId, false);

        public override void DoWork(System.Guid guid, uint id)
        {
            // This check always uses CameraIndex, even when UseStringId selects the camera by id,
            // so a string-id request whose index is missing or -1 stops here unless the polyscreen
            // holds that index.
            if (!Context.Polyscreen.ContainsCam(CameraIndex, RegistratorIP))
            {
                return;
            }
            // Only a Camera with a live window is changed; any other result is skipped by the
            // null-conditional chain without error.
            var camera =
                UseStringId
                    ? Context.DriversProvider.GetCameraById(RegistratorIP, CameraId, DriverType)
                    : Context.DriversProvider.GetCameraByIndex(RegistratorIP, CameraIndex, DriverType);

            (camera as Camera)?.LiveWindow?.SetSignalLostMessage(IsSignalLost);
        }
    }
}
