/*
 * Reports motion detected on a camera, identified by recorder IP, driver and camera index, as the
 * MoutionDetect command; name, time and type are optional.
 */
using System;
using Universal.BaseTypes.Enums;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// Motion detected on a camera.
    /// </summary>
    public class MoutionDetectCommand : OutputCommandBase
    {
        public MoutionDetectCommand() : base(MessageCommands.MoutionDetect)
        {
        }

        public string CameraName { get; set; }
        public int? CameraIndex { get; set; }
        public DateTime? MoutionDateTime { get; set; }
        public int? MoutionType { get; set; }
        public string RegistratorIP { get; set; }
        /// <summary>
        /// Not nullable, so an unset Driver holds DriverType's zero value, GalvoRia, not None.
        /// </summary>
        public DriverType Driver { get; set; }
    }
}
