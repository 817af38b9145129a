using System;
using Universal.Common.Messages.Commands;

namespace Universal.Common.Messages
{
    /// <summary>
    /// A command that arrived for the client, with the id and guid its answer echoes back.
    /// </summary>
    public class InputMessage : IDisposable
    {
        public InputMessage(uint id, Guid guid, InputCommandBase command)
        {
            ID = id;
            GUID = guid;
            Command = command;
        }

        public uint ID { get; }

        public Guid GUID { get; }

        public InputCommandBase Command { get; private set; }

        /// <summary>
        /// Drops the command and its parameters once it has run.
        /// </summary>
        public void Dispose()
        {
            Command = null;
        }
    }
}
