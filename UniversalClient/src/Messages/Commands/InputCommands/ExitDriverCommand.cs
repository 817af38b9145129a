/*
 * Defines the command object for EXIT_APPLICATION, which keeps the received parameters and exposes
 * the registrator IP while doing no work.
 */
using System;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using Universal.Common;


namespace UniversalClient.Messages.Commands.InputCommands
{
    /// <summary>
    /// EXIT_APPLICATION is accepted but does nothing in DoWork.
    /// </summary>
    class ExitDriverCommand : InputCommandBase
    {    
        /// <summary>
        /// Unlike the other input commands, this one takes no client context.
        /// </summary>
        public ExitDriverCommand(CommandParamsDictionary<string, object> commandParams)
            :base(MessageCommands.EXIT_APPLICATION)
        {
            this.CommandParams = commandParams;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }
        /// <summary>
        /// Read from the dictionary on each access; DoWork never reads it.
        /// </summary>
        public string RegistratorIP => CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]);

        public override void DoWork(Guid guid, uint id)
        {
        }
    }
}
