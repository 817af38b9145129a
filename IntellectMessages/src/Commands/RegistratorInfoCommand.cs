/*
 * Exposes a RegistratorInfo message's parameters as typed properties, built by
 * CommandsHelper.GetOutputCommand for that command name. Keys come from nameof, so renaming a
 * property renames the key it reads. Every read recasts through GetParamValue, so a mistyped value
 * gives the type's default.
 */
using System;
using static IntellectMessages.CommandsHelper;

namespace IntellectMessages.Messages.Commands
{
    public class RegistratorInfoCommand : OutputCommandBase
    {
        public RegistratorInfoCommand(CommandParamsDictionary<string, object> commandParams)
            :base()
        {
            Commands = CommandsHelper.Commands.RegistratorInfo;
            CommandType = CommandsHelper.CommandType.NoResponse;
            CommandParams = commandParams;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public int? CameraCount { get { return CommandsHelper.GetParamValue<int?>(CommandParams[nameof(CameraCount)]); } }

        /// <summary>
        /// A failed cast reads as Connecting, the ConnectionState member equal to 0.
        /// </summary>
        public CommandsHelper.ConnectionState State { get { return CommandsHelper.GetParamValue<CommandsHelper.ConnectionState>(CommandParams[nameof(State)]); } }

        public string RegistratorIP { get { return CommandsHelper.GetParamValue<string>(CommandParams[nameof(RegistratorIP)]); } }

        public DateTime? ServerTime { get { return CommandsHelper.GetParamValue<DateTime?>(CommandParams[nameof(ServerTime)]); } }

        public CommandsHelper.Drivers Driver { get { return CommandsHelper.GetParamValue<CommandsHelper.Drivers>(CommandParams[nameof(Driver)]); } }

        public DateTime? TimeStamp { get { return CommandsHelper.GetParamValue<DateTime?>(CommandParams[nameof(TimeStamp)]); } }

        /// <summary>
        /// Carried as one string, not a parsed list.
        /// </summary>
        public string CameraInfoList { get { return CommandsHelper.GetParamValue<string>(CommandParams[nameof(CameraInfoList)]); } }

        /// <summary>
        /// A boxed int such as 7 fails the unbox to long? and reads as null.
        /// </summary>
        public long? MsgId { get { return CommandsHelper.GetParamValue<long?>(CommandParams[nameof(MsgId)]); } }

        /// <summary>
        /// A failed cast reads as Async; Answer shares its value with Sync, so the two names
        /// compare equal.
        /// </summary>
        public CommandsHelper.MsgTypeAnswer TypeAnswer { get { return CommandsHelper.GetParamValue<CommandsHelper.MsgTypeAnswer>(CommandParams[nameof(TypeAnswer)]); } }

        public bool Connected { get { return CommandsHelper.GetParamValue<bool>(CommandParams[nameof(Connected)]); } }
    }
}
