/*
 * Exposes a QueryRestartArchiveVideo message's parameters as typed properties, built by
 * CommandsHelper.GetOutputCommand for that command name. It reads the same keys as
 * QueryRestartVideoCommand, plus StartTime and WindowIndex. Each getter recasts on every read, and
 * a failed cast gives the type's default.
 */
using System;
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class QueryRestartArchiveVideoCommand : OutputCommandBase
    {
        public QueryRestartArchiveVideoCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.QueryRestartArchiveVideo;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]); } }

        /// <summary>
        /// A driver stored as its name string, such as "Qnap", fails the cast and reads as
        /// GalvoRia.
        /// </summary>
        public CommandsHelper.Drivers Driver { get { return CommandsHelper.GetParamValue<CommandsHelper.Drivers>(CommandParams["Driver"]); } }

        public int? CameraIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams["CameraIndex"]); } }

        /// <summary>
        /// A non-string value reads as null.
        /// </summary>
        public string StreamID { get { return CommandsHelper.GetParamValue<string>(CommandParams["StreamID"]); } }

        /// <summary>
        /// The read is as nullable DateTime, so a bad value gives null.
        /// </summary>
        public DateTime? StartTime { get { return CommandsHelper.GetParamValue<DateTime?>(CommandParams["StartTime"]); } }

        public int? WindowIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams["WindowIndex"]); } }
    }
}
