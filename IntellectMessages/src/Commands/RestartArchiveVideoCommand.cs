/*
 * Command of kind RestartArchiveVideo, typed NeedResponse. It carries an address, window and
 * camera indices, a URL, a stream id, a stream type, an optional start time and a driver.
 */
using System;

namespace IntellectMessages.Messages.Commands
{
    public class RestartArchiveVideoCommand : InputCommandBase
    {
        public RestartArchiveVideoCommand()
        {
            this.Commands = CommandsHelper.Commands.RestartArchiveVideo;
            this.CommandType = CommandsHelper.CommandType.NeedResponse;
        }

        public string RegistratorIP { get; set; }
        /// <summary>
        /// This index and CameraIndex below are both nullable and independent, so either may be
        /// left null.
        /// </summary>
        public int? WindowIndex { get; set; }
        public int? CameraIndex { get; set; }
        public string Url { get; set; }
        public string StreamID { get; set; }
        public CommandsHelper.StreamType StreamVideoType { get; set; }
        /// <summary>
        /// Null when no start point is set.
        /// </summary>
        public DateTime? StartTime { get; set; }

        public CommandsHelper.Drivers Driver { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
