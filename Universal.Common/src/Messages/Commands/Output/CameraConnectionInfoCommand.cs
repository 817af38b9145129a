/*
 * Reports that a camera's signal state changed, as the CameraConnectionInfo command; the camera is
 * identified by recorder IP, driver and index.
 */
using System;
using Universal.BaseTypes.Enums;

namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// A camera's signal came or went.
    /// </summary>
    public class CameraConnectionInfoCommand : OutputCommandBase
    {
        public CameraConnectionInfoCommand() : base(MessageCommands.CameraConnectionInfo)
        {
        }

        public int? CameraIndex { get; set; }
        public string RegistratorIP { get; set; }
        public DriverEventTag CameraState { get; set; }
        public DateTime? StateChangedDateTime { get; set; }
        /// <summary>
        /// Not nullable, so an unset Driver holds DriverType's zero value, GalvoRia, not None.
        /// </summary>
        public DriverType Driver { get; set; }
    }
}
