/*
 * Exposes an ArchiveWindowCloseInfo message's parameters as typed properties, created by
 * CommandsHelper.GetOutputCommand for that command name. Keys come from nameof, so renaming a
 * property changes the key it reads, and the sender must use the new name too. Every read recasts
 * through GetParamValue, so failed casts give defaults rather than exceptions.
 */
using System;
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class ArchiveWindowCloseInfoCommand : OutputCommandBase
    {
        public ArchiveWindowCloseInfoCommand(CommandParamsDictionary<string, object> commandParams)
            : base()
        {
            Commands = CommandsHelper.Commands.ArchiveWindowCloseInfo;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public int? CameraIndex { get { return CommandsHelper.GetParamValue<int?>(CommandParams[nameof(CameraIndex)]); } }

        public double CoordinateX { get { return CommandsHelper.GetParamValue<double>(CommandParams[nameof(CoordinateX)]); } }

        public double CoordinateY { get { return CommandsHelper.GetParamValue<double>(CommandParams[nameof(CoordinateY)]); } }

        public double Height { get { return CommandsHelper.GetParamValue<double>(CommandParams[nameof(Height)]); } }

        public double Width { get { return CommandsHelper.GetParamValue<double>(CommandParams[nameof(Width)]); } }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams[nameof(RegistratorIP)]); } }

        /// <summary>
        /// Not nullable, so a failed cast gives DateTime.MinValue, not null.
        /// </summary>
        public DateTime Time { get { return CommandsHelper.GetParamValue<DateTime>(CommandParams[nameof(Time)]); } }

        /// <summary>
        /// A null or non-bool value reads as false, the same as an explicit false.
        /// </summary>
        public bool RememberWindow { get { return CommandsHelper.GetParamValue<bool>(CommandParams[nameof(RememberWindow)]); } }
    }
}
