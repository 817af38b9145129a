/*
 * Exposes the window placement carried by a CoordinatesLiveWindow message, built by
 * CommandsHelper.GetOutputCommand for that command name. Getters recast their key on each read
 * through GetParamValue, which catches cast failures and returns the type's default.
 */
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class CoordinatesLiveWindowCommand : OutputCommandBase
    {
        public CoordinatesLiveWindowCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.CoordinatesLiveWindow;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        /// <summary>
        /// Sealed, so no subclass can redirect the storage the getters read.
        /// </summary>
        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public int? CameraIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams["CameraIndex"]); } }

        /// <summary>
        /// Not nullable: a null or a boxed int such as 10 reads as 0, and looks the same as a real
        /// 0 coordinate.
        /// </summary>
        public double CoordinateX { get { return CommandsHelper.GetParamValue<double>(CommandParams["CoordinateX"]); } }

        public double CoordinateY { get { return CommandsHelper.GetParamValue<double>(CommandParams["CoordinateY"]); } }

        public double Height { get { return CommandsHelper.GetParamValue<double>(CommandParams["Height"]); } }

        public double Width { get { return CommandsHelper.GetParamValue<double>(CommandParams["Width"]); } }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]); } }
    }
}
