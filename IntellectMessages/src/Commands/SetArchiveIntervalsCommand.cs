/*
 * Command of kind SetArchiveIntervals, typed NeedResponse, that targets a camera and window on an
 * address and carries a list of archive intervals.
 */
using System.Collections.Generic;

namespace IntellectMessages.Messages.Commands
{
    public class SetArchiveIntervalsCommand : InputCommandBase
    {
        public SetArchiveIntervalsCommand()
        {
            this.Commands = CommandsHelper.Commands.SetArchiveIntervals;
            this.CommandType = CommandsHelper.CommandType.NeedResponse;
        }

        public string RegistratorIP { get; set; }
        public int? CameraIndex { get; set; }
        public int? WindowIndex { get; set; }

        /// <summary>
        /// Holds the list only here; the public surface sees it solely as XML text.
        /// </summary>
        private List<ArchiveInterval> _intervals;
        /// <summary>
        /// The getter serializes _intervals through XmlHelper on every read, and the setter
        /// replaces the list with a freshly parsed one. Until the setter runs, _intervals is null
        /// and the getter hands null to SerializeObject.
        /// </summary>
        public string ArchiveIntervalsList
        {
            get { return XmlHelper.SerializeObject(_intervals); }
            set { _intervals = XmlHelper.DeserializeObject<List<ArchiveInterval>>(value); }
        }

        public CommandsHelper.Drivers Driver { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
