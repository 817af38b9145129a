/*
 * Sends a recorder's clock as the ServerDateTime command; both times are nullable and stay null
 * unless set, while Driver defaults to GalvoRia.
 */
using System;
using Universal.BaseTypes.Enums;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// A recorder's clock.
    /// </summary>
    public class ServerDateTimeCommand : OutputCommandBase
    {
        public ServerDateTimeCommand() : base(MessageCommands.ServerDateTime)
        {
        }

        public DateTime? RegistratorDateTime { get; set; }
        public DateTime? DateTimeStamp { get; set; }
        public string RegistratorIP { get; set; }
        public DriverType Driver { get; set; }
    }
}
