/*
 * Command object for a screen layout. It carries a grid of rows and columns, a monitor, sizing and
 * timing values, display flags, a settings file path and a driver. Its constructor sets the
 * command kind to ApplyPolyscreenSettings and the type to NoResponse.
 */
namespace IntellectMessages.Messages.Commands
{
    public class ApplyPolyscreenSettingsCommand : InputCommandBase
    {
        public ApplyPolyscreenSettingsCommand()
        {
            this.Commands = CommandsHelper.Commands.ApplyPolyscreenSettings;
            this.CommandType = CommandsHelper.CommandType.NoResponse;
        }

        public int Rows { get; set; }
        public int Columns { get; set; }
        /// <summary>
        /// A byte, so the monitor number can only be 0 to 255.
        /// </summary>
        public byte MonitorNumber { get; set; }
        public int Vertical { get; set; }
        public int Horizontal { get; set; }
        public double WindPercent { get; set; }
        public bool AutoArrangeEnabled { get; set; }
        public int TimeLimit { get; set; }
        public bool OnTop { get; set; }
        public bool AspectRatio { get; set; }
        public int ScreenNumberMaximized { get; set; }
        public string SettingsFile { get; set; }
        public CommandsHelper.Drivers Driver { get; set; }

        /// <summary>
        /// This is evaluated on every read by passing this instance to
        /// CommandsHelper.GetDictionaryParam, so it reflects property values set after
        /// construction.
        /// </summary>
        public override CommandParamsDictionary<string, object> CommandParams => CommandsHelper.GetDictionaryParam(this);
    }
}
