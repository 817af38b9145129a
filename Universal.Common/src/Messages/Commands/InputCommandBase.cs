using System;

namespace Universal.Common.Messages.Commands
{
    /// <summary>
    /// A command the client received: which one it is, its parameters as they arrived, and the
    /// work it does.
    /// </summary>
    public abstract class InputCommandBase
    {
        protected InputCommandBase()
        {
        }

        protected InputCommandBase(MessageCommands commands)
        {
            Commands = commands;
        }

        public MessageCommands Commands { get; protected set; }

        public MessageCommandType CommandType { get; protected set; }

        public abstract CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        /// <summary>
        /// guid and id are the request's, for the answer to echo.
        /// </summary>
        public virtual void DoWork(Guid guid, uint id)
        {
        }
    }
}
