/*
 * Exposes a CameraConnectionInfo message's parameters as typed properties, built by
 * CommandsHelper.GetOutputCommand for that command name. Each getter recasts its key through
 * GetParamValue on every read, so a mistyped value gives the type's default.
 */
using System;
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class CameraConnectionInfoCommand : OutputCommandBase
    {
        public CameraConnectionInfoCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.CameraConnectionInfo;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public int? CameraIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams["CameraIndex"]); } }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]); } }

        /// <summary>
        /// A value that fails the cast reads as WriterStart, the EventTag member equal to 0, not as
        /// an unknown state.
        /// </summary>
        public CommandsHelper.EventTag CameraState { get { return CommandsHelper.GetParamValue<CommandsHelper.EventTag>(CommandParams["CameraState"]); } }

        /// <summary>
        /// A null or mistyped time reads as null.
        /// </summary>
        public DateTime? StateChangedDateTime { get { return CommandsHelper.GetParamValue<DateTime?>(CommandParams["StateChangedDateTime"]); } }

        public CommandsHelper.Drivers Driver { get { return CommandsHelper.GetParamValue<CommandsHelper.Drivers>(CommandParams["Driver"]); } }
    }
}
