using System;
using System.Windows.Forms;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;

namespace UniversalClient.Messages.Commands.InputCommands
{
    internal class ExecuteUserActionCommand : Universal.Common.Messages.Commands.InputCommandBase
    {
        public ExecuteUserActionCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
        {
            Commands = MessageCommands.ExecuteUserAction;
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

        public DriverType DriverType
        {
            get { return CommandParams[CommandConst.Driver].GetParamValue<DriverType>(); }
        }

        public int? Index
        {
            get { return CommandParams[CommandConst.Index].GetParamValue<int?>(); }
        }

        private MsgTypeAnswer? TypeAnswer
        {
            get { return CommandParams.ValueOrDefault<MsgTypeAnswer>(CommandConst.TypeAnswer); }
        }
    }
}
