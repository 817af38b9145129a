/*
 * Command of kind SetArchiveVideoDateTime, typed NoResponse. It carries a camera index, address,
 * credentials, a nullable start date and a driver.
 */
using System;

namespace IntellectMessages.Messages.Commands
{
    public class SetArchiveVideoDateTimeCommand : InputCommandBase
    {
        public SetArchiveVideoDateTimeCommand()
        {
            this.Commands = CommandsHelper.Commands.SetArchiveVideoDateTime;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        public int? CameraIndex { get; set; }
        public string RegistratorIP { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Nullable, so null means no start date was given rather than DateTime.MinValue.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
