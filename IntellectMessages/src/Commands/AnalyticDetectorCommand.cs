/*
 * Exposes an AnalyticDetector message's parameters as typed properties, built by
 * CommandsHelper.GetOutputCommand for that command name. Getters recast their key on each read,
 * and every property is nullable or a string, so a failed cast yields null.
 */
using System;
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class AnalyticDetectorCommand : OutputCommandBase
    {
        public AnalyticDetectorCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.AnalyticDetector;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public int? CameraIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams["CameraIndex"]); } }

        public DateTime? Time { get { return CommandsHelper.GetParamValue<DateTime?>(CommandParams["Time"]); } }

        public string Data { get { return CommandsHelper.GetParamValue<string>(CommandParams["Data"]); } }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]); } }

        /// <summary>
        /// Kept as a raw int?; a boxed long such as 3L fails the unbox and reads as null.
        /// </summary>
        public int? EventType { get { return CommandsHelper.GetParamValue<int?>(CommandParams["EventType"]); } }
    }
}
