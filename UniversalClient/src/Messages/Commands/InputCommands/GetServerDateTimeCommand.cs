/*
 * Answers a request for a registrator's clock: it looks up the registrator by IP under the
 * requested driver and replies with a ServerDateTimeCommand holding its DateTime and
 * DateTimeStamp. The reply goes back through Context.Messager with the incoming guid and id, so
 * the sender can match it to its request.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;

// ReSharper disable ParameterHidesMember

namespace UniversalClient.Messages.Commands.InputCommands
{
  public class GetServerDateTimeCommand : InputCommandBase
  {
    public GetServerDateTimeCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
    {
      Commands = MessageCommands.GetServerTime;
      CommandType = MessageCommandType.Request;
      CommandParams = commandParams;
      Context = context;
    }

    public override sealed CommandParamsDictionary<string, object> CommandParams { get; protected set; }

    public IClientContext Context { get; }

    public string RegistratorIP => CommandParams["RegistratorIP"].GetParamValue<string>();

    public DriverType Driver => CommandParams["Driver"].GetParamValue<DriverType>();

    public override void DoWork(Guid guid, uint id)
    {
      // Both values stay at DateTime.MinValue unless the lookup below succeeds, so MinValue in the
      // reply means no registrator was found.
      var registratorDateTime = DateTime.MinValue;
      var dateTimeStamp = DateTime.MinValue;
      IRegistrator registrator = null;
      // The driver entity is cast with "as", so a driver that is not a server type leaves it null
      // and the reply carries MinValue.
      var driverEntity = Context.DriversProvider.GetDriverEntity(Driver) as IDriverEntityServerType;
      if (driverEntity != null && driverEntity.Registrators.TryGetEntity(RegistratorIP, out registrator))
      {
        registratorDateTime = registrator.DateTime;
        dateTimeStamp = registrator.DateTimeStamp;
      }

      // A reply is sent on every call, found or not; there is no try/catch, so an exception from
      // the lookup or the send reaches the caller of DoWork.
      Context.Messager.SendCommand(
        new ServerDateTimeCommand
        {
          RegistratorDateTime = registratorDateTime,
          RegistratorIP = RegistratorIP,
          DateTimeStamp = dateTimeStamp
        }, guid, id, Driver);
    }
  }
}
