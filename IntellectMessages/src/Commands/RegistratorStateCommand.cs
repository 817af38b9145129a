/*
 * Exposes a RegistratorConnectionState message's parameters as typed properties, built by
 * CommandsHelper.GetOutputCommand for that command name. Getters recast their key through
 * GetParamValue on each read.
 */
using System;
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class RegistratorStateCommand : OutputCommandBase
    {
        public RegistratorStateCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.RegistratorConnectionState;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        /// <summary>
        /// Read as bool and then widened, so a null or mistyped value gives false, never null.
        /// </summary>
        public bool? Connected { get { return CommandsHelper.GetParamValue<bool>(CommandParams["Connected"]); } }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]); } }

        public DateTime? TimeStamp { get { return CommandsHelper.GetParamValue<DateTime?>(CommandParams["TimeStamp"]); } }
    }
}
