/*
 * Exposes a LiveWindowCloseInfo message's parameters as typed properties, built by
 * CommandsHelper.GetOutputCommand for that command name. Keys come from nameof, so a renamed
 * property reads a renamed key. Each getter recasts through GetParamValue on every read, giving
 * the type's default when the cast fails.
 */
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class LiveWindowCloseInfoCommand : OutputCommandBase
    {
        public LiveWindowCloseInfoCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.LiveWindowCloseInfo;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public int? CameraIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams[nameof(CameraIndex)]); } }

        /// <summary>
        /// A boxed float fails the unbox to double and reads as 0.
        /// </summary>
        public double CoordinateX { get { return CommandsHelper.GetParamValue<double>(CommandParams[nameof(CoordinateX)]); } }

        public double CoordinateY { get { return CommandsHelper.GetParamValue<double>(CommandParams[nameof(CoordinateY)]); } }

        public double Height { get { return CommandsHelper.GetParamValue<double>(CommandParams[nameof(Height)]); } }

        public double Width { get { return CommandsHelper.GetParamValue<double>(CommandParams[nameof(Width)]); } }

        /// <summary>
        /// A null or non-bool value reads as false, the same as an explicit false.
        /// </summary>
        public bool RememberWindow { get { return CommandsHelper.GetParamValue<bool>(CommandParams[nameof(RememberWindow)]); } }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams[nameof(RegistratorIP)]); } }
    }
}
