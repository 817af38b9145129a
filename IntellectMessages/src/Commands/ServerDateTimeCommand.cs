/*
 * Exposes a ServerDateTime message's parameters as typed properties, built by
 * CommandsHelper.GetOutputCommand for that command name. Getters recast their key on each read
 * through GetParamValue, so a mistyped value gives null, or GalvoRia for Driver.
 */
using System;
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class ServerDateTimeCommand : OutputCommandBase
    {
        public ServerDateTimeCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.ServerDateTime;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        /// <summary>
        /// A date sent as text, such as an ISO string, fails the cast and reads as null.
        /// </summary>
        public DateTime? RegistratorDateTime { get { return CommandsHelper.GetParamValue<DateTime?>(CommandParams["RegistratorDateTime"]); } }

        public DateTime? DateTimeStamp { get { return CommandsHelper.GetParamValue<DateTime?>(CommandParams["DateTimeStamp"]); } }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]); } }

        public CommandsHelper.Drivers Driver { get { return CommandsHelper.GetParamValue<CommandsHelper.Drivers>(CommandParams["Driver"]); } }
    }
}
