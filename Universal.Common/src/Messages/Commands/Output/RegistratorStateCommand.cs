/*
 * Reports whether a recorder is connected, as the RegistratorConnectionState command; Connected is
 * nullable and stays null unless set.
 */
using System;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// Whether a recorder is connected.
    /// </summary>
    public class RegistratorStateCommand : OutputCommandBase
    {
        public RegistratorStateCommand() : base(MessageCommands.RegistratorConnectionState)
        {
        }

        public bool? Connected { get; set; }
        public string RegistratorIP { get; set; }
        public DateTime? TimeStamp { get; set; }
        public MsgTypeAnswer TypeAnswer { get; set; }
    }
}
