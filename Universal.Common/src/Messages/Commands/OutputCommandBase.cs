using System.Linq;

namespace Universal.Common.Messages.Commands
{
    /// <summary>
    /// A notification or answer the client sends. Its parameters are its own public properties by
    /// name, built as the sending side builds them, so each property carries the key and the type
    /// that the sending side's reader of the command expects.
    /// </summary>
    public abstract class OutputCommandBase
    {
        protected OutputCommandBase(MessageCommands commands)
        {
            Commands = commands;
        }

        public MessageCommands Commands { get; }

        public MessageCommandType CommandType { get; set; }

        public CommandParamsDictionary<string, object> CommandParams
        {
            get
            {
                var result = new CommandParamsDictionary<string, object>();
                foreach (var param in IntellectMessages.CommandsHelper.GetDictionaryParam(this)
                             .Where(p => p.Key != nameof(Commands) && p.Key != nameof(CommandType)))
                    result.Add(param.Key, param.Value);
                return result;
            }
        }
    }
}
