/*
 * Answers whether one recorder of a given driver is reachable. DoWork gets the driver entity for
 * DriverType and treats it as a server-type driver. If a recorder is registered under
 * RegistratorIP, it asks that recorder IsAvailable. It then sends a RegistratorStateCommand with
 * the result and a timestamp, reusing the incoming guid and id so the reply can be matched to the
 * request. If anything throws, the error is logged and the same reply is sent with Connected
 * false.
 */
using System;
using Universal.BaseTypes;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;

namespace UniversalClient.Messages.Commands.InputCommands
{
    internal class CheckConnectionStateCommand : Universal.Common.Messages.Commands.InputCommandBase
    {
        public CheckConnectionStateCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
        {
            Commands = MessageCommands.CheckConnectionState;
            CommandType = MessageCommandType.Input;
            CommandParams = commandParams;
            Context = context;
        }

        public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

        public IClientContext Context { get; }

        public string RegistratorIP
        {
            get { return CommandParams[CommandConst.RegistratorIp].GetParamValue<string>(); }
        }

        public DriverType DriverType
        {
            get { return CommandParams[CommandConst.Driver].GetParamValue<DriverType>(); }
        }

        public MsgTypeAnswer? TypeAnswer
        {
            get { return CommandParams.ValueOrDefault<MsgTypeAnswer>(CommandConst.TypeAnswer); }
        }

        public override void DoWork(Guid guid, uint id)
        {
            IRegistrator registrator = null;
            var connected = false;
            try
            {
                // The as-cast gives null for a driver that is not server-type; that case returns
                // with no reply at all, unlike the failure path below.
                var driver = Context.DriversProvider.GetDriverEntity(DriverType) as IDriverEntityServerType;
                if (driver == null)
                    return;
                // When no recorder is registered under this address, TryGetEntity fails and
                // connected stays false, so an unknown address is reported as not connected rather
                // than as an error.
                if (driver.Registrators.TryGetEntity(RegistratorIP, out registrator))
                    connected = registrator.IsAvailable();

                Context?.Messager.SendCommand(new RegistratorStateCommand
                {
                    RegistratorIP = RegistratorIP,
                    Connected = connected,
                    TimeStamp = DateTime.Now,
                    TypeAnswer = TypeAnswer ?? MsgTypeAnswer.OneWay
                }, guid, id, DriverType);
            }
            catch (Exception ex)
            {
                Implements.Logger.WriteEntry(ex.Message + ex.StackTrace + ex.InnerException);
                // The catch still replies, so a fault after the driver check ends as a Connected
                // false answer instead of silence.
                Context?.Messager.SendCommand(new RegistratorStateCommand
                {
                    RegistratorIP = RegistratorIP,
                    Connected = false,
                    TimeStamp = DateTime.Now,
                    TypeAnswer = TypeAnswer ?? MsgTypeAnswer.OneWay
                }, guid, id, DriverType);
            }
        }
    }
}
