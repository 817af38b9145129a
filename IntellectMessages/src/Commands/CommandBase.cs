/*
 * Abstract root that holds a command's kind and response type and requires subclasses to supply
 * DoWork.
 */
namespace IntellectMessages.Messages.Commands
{
    public abstract class CommandBase
    {
        public CommandsHelper.CommandType CommandType { get; set; }

        public CommandsHelper.Commands Commands { get; set; }

        public abstract void DoWork();
    }
}
