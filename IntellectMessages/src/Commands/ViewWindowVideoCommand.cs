/*
 * Command of kind ViewWindowVideo, typed NoResponse, describing a live video window. It carries
 * optional geometry and a time limit, a camera by index or name, credentials, screen and display
 * flags, a stream id, a live URL, a codec, a stream type, a driver and an optional timestamp.
 */
using System;

namespace IntellectMessages.Messages.Commands
{
    public class ViewWindowVideoCommand : InputCommandBase
    {
        public ViewWindowVideoCommand()
        {
            this.Commands = CommandsHelper.Commands.ViewWindowVideo;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        /// <summary>
        /// Four nullable doubles, so any side of the window can be left unset.
        /// </summary>
        public double? Height { get; set; }
        public double? Width { get; set; }
        public double? Top { get; set; }
        public double? Left { get; set; }
        public int? TimeLimit { get; set; }
        public int? CameraIndex { get; set; }
        public string CameraName { get; set; }
        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// A nullable bool, so it has three states: true, false or unset.
        /// </summary>
        public bool? IsBeginTimeLimitByEvent { get; set; }
        public int? ScreenIndex { get; set; }
        public bool onTop { get; set; }
        public bool AspectRatio { get; set; }
        public int ScreenNumberMaximized { get; set; }
        public string StreamID { get; set; }
        public string LiveUrl { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        /// <summary>
        /// Codec and StreamVideoType are enums and always carry a value; when not set they hold
        /// each enum's zero value.
        /// </summary>
        public CommandsHelper.CodecType Codec { get; set; }
        public CommandsHelper.StreamType StreamVideoType { get; set; }
        /// <summary>
        /// Nullable; null when no timestamp was set.
        /// </summary>
        public DateTime? TimeStamp { get; set; }

        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
