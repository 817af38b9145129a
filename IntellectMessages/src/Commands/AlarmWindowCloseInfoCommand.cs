/*
 * Exposes an AlarmWindowCloseInfo message's parameters as typed properties over a parameter
 * dictionary; CommandsHelper.GetOutputCommand builds it when the command name parses to that
 * member. Each getter looks its key up on every read, then casts the value through GetParamValue.
 * The lookup runs before GetParamValue is entered, so only the cast is guarded, and a failed cast
 * gives the type's default.
 */
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class AlarmWindowCloseInfoCommand : OutputCommandBase
    {
        public AlarmWindowCloseInfoCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.AlarmWindowCloseInfo;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public int? CameraIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams[nameof(CameraIndex)]); } }

        /// <summary>
        /// A boxed int such as 5 fails the unbox to double and reads as 0.
        /// </summary>
        public double CoordinateX { get { return CommandsHelper.GetParamValue<double>(CommandParams[nameof(CoordinateX)]); } }

        public double CoordinateY { get { return CommandsHelper.GetParamValue<double>(CommandParams[nameof(CoordinateY)]); } }

        public double Height { get { return CommandsHelper.GetParamValue<double>(CommandParams[nameof(Height)]); } }

        public double Width { get { return CommandsHelper.GetParamValue<double>(CommandParams[nameof(Width)]); } }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams[nameof(RegistratorIP)]); } }
    }
}
