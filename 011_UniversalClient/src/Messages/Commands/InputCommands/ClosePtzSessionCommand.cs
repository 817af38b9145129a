using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;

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
            get { return CommandParams.ValueOrDefault(CommandConst.UseStringId, false); }
        }

        public int CameraIndex
        {
            get { return CommandParams.ValueOrDefault(CommandConst.CameraIndex, -1); }
        }

        public string CameraId
        {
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
    }
}
