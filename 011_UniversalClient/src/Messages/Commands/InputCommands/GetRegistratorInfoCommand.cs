using Universal.Common.Messages.Commands;
using Universal.BaseTypes.Enums;
using Universal.Common;

namespace UniversalClient.Messages.Commands.InputCommands
{
    internal class GetRegistratorInfoCommand : Universal.Common.Messages.Commands.InputCommandBase
    {
        public GetRegistratorInfoCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
        {
            Commands = MessageCommands.GetRegistratorInfo;
            CommandType = MessageCommandType.Input;
            CommandParams = commandParams;
            Context = context;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public IClientContext Context { get; }

        public string RegistratorIP
        {
            get { return CommandParams[CommandConst.RegistratorIp].GetParamValue<string>(); }
        }

        public string Login
        {
            get { return CommandParams[CommandConst.Login].GetParamValue<string>(); }
        }

        public string Password
        {
            get { return CommandParams[CommandConst.Password].GetParamValue<string>(); }
        }

        public int? Port
        {
            get { return CommandParams[CommandConst.Port].GetParamValue<int?>(); }
        }

        public MsgTypeAnswer? TypeAnswer
        {
            get { return CommandParams.ValueOrDefault<MsgTypeAnswer>(CommandConst.TypeAnswer); }
        }

        public DriverType DriverType
        {
            get { return CommandParams[CommandConst.Driver].GetParamValue<DriverType>(); }
        }
    }
}
