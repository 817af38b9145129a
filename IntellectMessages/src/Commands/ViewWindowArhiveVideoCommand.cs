/*
 * Command of kind ViewWindowArhiveVideo, typed NoResponse, describing an archive playback window.
 * It holds optional geometry, a time limit, a camera, a date range, credentials, a target screen,
 * display flags, an archive URL, a stream id and type, and a driver.
 */
using System;

namespace IntellectMessages.Messages.Commands
{
    public class ViewWindowArhiveVideoCommand : InputCommandBase
    {
        public ViewWindowArhiveVideoCommand()
        {
            this.Commands = CommandsHelper.Commands.ViewWindowArhiveVideo;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        /// <summary>
        /// Geometry values are nullable doubles, so each of the four can be left unset on its own.
        /// </summary>
        public double? Height { get; set; }
        public double? Width { get; set; }
        public double? Top { get; set; }
        public double? Left { get; set; }

        /// <summary>
        /// A separate flag next to the geometry; it defaults to false.
        /// </summary>
        public bool ApplyPosition { get; set; }

        public int? TimeLimit { get; set; }
        public int? CameraIndex { get; set; }
        public string CameraName { get; set; }
        /// <summary>
        /// Both ends of the range are nullable, so either may be open.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public int? ScreenIndex { get; set; }
        public bool onTop { get; set; }
        public bool AspectRatio { get; set; }
        /// <summary>
        /// A plain int, so it defaults to 0, while ScreenIndex above is nullable.
        /// </summary>
        public int ScreenNumberMaximized { get; set; }
        public string ArchiveUrl { get; set; }
        public string StreamID { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        public CommandsHelper.StreamType StreamVideoType { get; set; }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
