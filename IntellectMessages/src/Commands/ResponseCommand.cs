/*
 * Exposes a ResponseCommand message's parameters as typed properties, built by
 * CommandsHelper.GetOutputCommand for that command name. Getters recast their key on each read,
 * and a value that fails the cast reads as the type's default.
 */
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class ResponseCommand : OutputCommandBase
    {
        public ResponseCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.ResponseCommand;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]); } }

        /// <summary>
        /// Nullable, so a null or non-bool result reads as null rather than false.
        /// </summary>
        public bool? Result { get { return CommandsHelper.GetParamValue<bool?>(CommandParams["Result"]); } }

        public string Error { get { return CommandsHelper.GetParamValue<string>(CommandParams["Error"]); } }

        /// <summary>
        /// Driver falls back to GalvoRia when it cannot be cast.
        /// </summary>
        public CommandsHelper.Drivers Driver { get { return CommandsHelper.GetParamValue<CommandsHelper.Drivers>(CommandParams["Driver"]); } }
    }
}
