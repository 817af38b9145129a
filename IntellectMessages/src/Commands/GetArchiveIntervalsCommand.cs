/*
 * Exposes a GetArchiveIntervals message's parameters as typed properties, built by
 * CommandsHelper.GetOutputCommand for that command name, with the same keys PlayArchiveCommand
 * reads. Like the other output commands, it is tagged NoResponse. Getters recast their key on each
 * read, and a failed cast gives the type's default.
 */
using System;
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class GetArchiveIntervalsCommand : OutputCommandBase
    {
        public GetArchiveIntervalsCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.GetArchiveIntervals;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        /// <summary>
        /// Nullable, so a null or mistyped start reads as null.
        /// </summary>
        public DateTime? StartTime { get { return CommandsHelper.GetParamValue<DateTime?>(CommandParams["StartTime"]); } }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]); } }

        /// <summary>
        /// Driver falls back to GalvoRia when it cannot be cast.
        /// </summary>
        public CommandsHelper.Drivers Driver { get { return CommandsHelper.GetParamValue<CommandsHelper.Drivers>(CommandParams["Driver"]); } }

        public int? CameraIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams["CameraIndex"]); } }

        public int? WindowIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams["WindowIndex"]); } }

        /// <summary>
        /// A non-string value such as a boxed number reads as null, not as its text.
        /// </summary>
        public string StreamID { get { return CommandsHelper.GetParamValue<string>(CommandParams["StreamID"]); } }
    }
}
