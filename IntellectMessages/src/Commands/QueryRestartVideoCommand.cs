/*
 * Exposes a QueryRestartVideo message's parameters as typed properties, built by
 * CommandsHelper.GetOutputCommand for that command name. Getters recast their key through
 * GetParamValue on each read, so values that fail the cast come back as null for the string and
 * int? properties.
 */
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class QueryRestartVideoCommand : OutputCommandBase
    {
        public QueryRestartVideoCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.QueryRestartVideo;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]); } }

        /// <summary>
        /// An uncastable Driver value reads as GalvoRia, the zero member.
        /// </summary>
        public CommandsHelper.Drivers Driver { get { return CommandsHelper.GetParamValue<CommandsHelper.Drivers>(CommandParams["Driver"]); } }

        /// <summary>
        /// A boxed long such as 2L fails the unbox to int? and reads as null.
        /// </summary>
        public int? CameraIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams["CameraIndex"]); } }

        public string StreamID { get { return CommandsHelper.GetParamValue<string>(CommandParams["StreamID"]); } }
    }
}
