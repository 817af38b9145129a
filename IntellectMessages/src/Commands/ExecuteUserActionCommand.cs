/*
 * Command of kind ExecuteUserAction, typed NoResponse, that names a registrator address, a driver
 * and a nullable index.
 */
using System;

namespace IntellectMessages.Messages.Commands
{
    public class ExecuteUserActionCommand : InputCommandBase
    {
        public ExecuteUserActionCommand()
        {
            this.Commands = CommandsHelper.Commands.ExecuteUserAction;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
        public string RegistratorIP { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        /// <summary>
        /// Nullable, so null means no index was given, separate from index 0.
        /// </summary>
        public int? Index { get; set; }
    }
}
