/*
 * Reports a recorder's connection state and cameras as the RegistratorInfo command.
 */
using System;
using Universal.BaseTypes.Enums;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// A connected recorder's state and cameras (CameraInfoList: the XML of its CamInfo array).
    /// </summary>
    public class RegistratorInfoCommand : OutputCommandBase
    {
        public RegistratorInfoCommand() : base(MessageCommands.RegistratorInfo)
        {
        }

        public int? CameraCount { get; set; }
        /// <summary>
        /// default(ConnectionState) is Connecting (0), so a State left unset reads as connecting.
        /// </summary>
        public ConnectionState State { get; set; }
        public string RegistratorIP { get; set; }
        public DateTime? ServerTime { get; set; }
        public DriverType Driver { get; set; }
        public DateTime? TimeStamp { get; set; }
        /// <summary>
        /// The CamInfo list as an XML-serialised string rather than objects, so the receiver must
        /// deserialize it to read the cameras.
        /// </summary>
        public string CameraInfoList { get; set; }
        public long? MsgId { get; set; }
        public MsgTypeAnswer TypeAnswer { get; set; }
        public bool Connected { get; set; }
    }
}
