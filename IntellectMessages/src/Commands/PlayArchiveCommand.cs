/*
 * Exposes a PlayArchiveVideo message's parameters as typed properties;
 * CommandsHelper.GetOutputCommand builds it for the PlayArchiveVideo name, not a name matching the
 * class. Getters recast their key on each read through GetParamValue, so a failed cast gives the
 * type's default.
 */
using System;
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class PlayArchiveCommand : OutputCommandBase
    {
        public PlayArchiveCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.PlayArchiveVideo;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public DateTime? StartTime { get { return CommandsHelper.GetParamValue<DateTime?>(CommandParams["StartTime"]); } }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]); } }

        /// <summary>
        /// A driver sent as its name, such as the string "Trassir", fails the cast and reads as
        /// GalvoRia.
        /// </summary>
        public CommandsHelper.Drivers Driver { get { return CommandsHelper.GetParamValue<CommandsHelper.Drivers>(CommandParams["Driver"]); } }

        public int? CameraIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams["CameraIndex"]); } }

        public int? WindowIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams["WindowIndex"]); } }

        public string StreamID { get { return CommandsHelper.GetParamValue<string>(CommandParams["StreamID"]); } }
    }
}
