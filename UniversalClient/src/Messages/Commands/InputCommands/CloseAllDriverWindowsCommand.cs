/*
 * Closes every camera window opened through one driver and can report the outcome. For a
 * server-type driver, each registered recorder is told to close all its cameras. Any other driver
 * is treated as camera-type, and each camera closes its archive windows and then its live window.
 * RememberWindows is passed to every close call. success is set only after the whole loop
 * finishes, so one camera that throws makes the command report false and leaves the items after it
 * untouched.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;

namespace UniversalClient.Messages.Commands.InputCommands
{
    public class CloseAllDriverWindowsCommand : Universal.Common.Messages.Commands.InputCommandBase
    {
        public CloseAllDriverWindowsCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
        {
            Commands = MessageCommands.CloseAllDriverWindows;
            CommandType = MessageCommandType.Self;
            CommandParams = commandParams;
            Context = context;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public IClientContext Context { get; }

        public DriverType DriverType
        {
            get { return CommandParams.ValueOrDefault<DriverType>(CommandConst.Driver); }
        }

        public MsgTypeAnswer TypeAnswer
        {
            get { return CommandParams.ValueOrDefault<MsgTypeAnswer>(CommandConst.TypeAnswer); }
        }

        public bool RememberWindows
        {
            get { return CommandParams.ValueOrDefault<bool>(CommandConst.RememberWindows); }
        }

        public override void DoWork(Guid guid, uint id)
        {
            bool success = false;
            try
            {
                // A null context ends the command with no reply, because the answer below also
                // goes through Context.
                if (Context == null)
                    return;
                IDriverEntity driver = Context.DriversProvider.GetDriverEntity(DriverType);
                if (driver is IDriverEntityServerType)
                {
                    foreach (IRegistrator item in (driver as IDriverEntityServerType).Registrators.GetValues())
                    {
                        item.CloseAllCameras(RememberWindows);
                    }
                }
                else
                {
                    // Any driver that is not server-type is cast to IDriverEntityCamType; an
                    // entity of neither kind gives null, the loop throws, and the catch logs it
                    // with success still false.
                    foreach (ICamera item in (driver as IDriverEntityCamType).Camers.GetValues())
                    {
                        item.CloseArchiveAll(RememberWindows);
                        item.CloseLive(RememberWindows);
                    }
                }

                success = true;
            }
            catch (Exception ex)
            {
                Implements.Logger.WriteEntry($"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}");
            }

            // Only TwoWay requests get a reply, and they get it after a logged failure too,
            // carrying the incoming guid and id.
            if (TypeAnswer == MsgTypeAnswer.TwoWay)
                Context?.Messager.SendCommand(new ResponseCommand()
                {
                    Result = success,
                    CommandType = MessageCommandType.Self,
                    TypeAnswer = MsgTypeAnswer.TwoWay
                }, guid, id, DriverType);
        }
    }
}
