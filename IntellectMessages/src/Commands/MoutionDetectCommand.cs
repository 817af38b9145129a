/*
 * Exposes a MoutionDetect message's parameters as typed properties, built by
 * CommandsHelper.GetOutputCommand for that command name. Each getter looks its key up on every
 * read and casts it through GetParamValue. A value of the wrong type gives the default instead of
 * throwing, which is null for every property but Driver.
 */
using System;
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class MoutionDetectCommand : OutputCommandBase
    {
        public MoutionDetectCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.MoutionDetect;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public string CameraName { get { return CommandsHelper.GetParamValue<string>(CommandParams["CameraName"]); } }

        public int? CameraIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams["CameraIndex"]); } }

        public DateTime? MoutionDateTime { get { return CommandsHelper.GetParamValue<DateTime?>(CommandParams["MoutionDateTime"]); } }

        /// <summary>
        /// Kept as a raw int with no enum mapping here; a boxed long reads as null.
        /// </summary>
        public int? MoutionType { get { return CommandsHelper.GetParamValue<int?>(CommandParams["MoutionType"]); } }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]); } }

        /// <summary>
        /// An uncastable Driver value reads as GalvoRia, the zero member, which cannot be told
        /// apart from a real GalvoRia.
        /// </summary>
        public CommandsHelper.Drivers Driver { get { return CommandsHelper.GetParamValue<CommandsHelper.Drivers>(CommandParams["Driver"]); } }
    }
}
