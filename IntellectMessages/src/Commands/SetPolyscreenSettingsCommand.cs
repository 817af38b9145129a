/*
 * Marks a SetPolyscreenSettings message and keeps its parameter dictionary, built by
 * CommandsHelper.GetOutputCommand for that name; it adds no typed getters, so readers use
 * CommandParams directly.
 */
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class SetPolyscreenSettingsCommand : OutputCommandBase
    {
        public SetPolyscreenSettingsCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.SetPolyscreenSettings;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }
    }
}
