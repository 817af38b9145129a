/*
 * Asks a registrator to set its date and time and reports whether it worked. The driver entity is
 * cast directly to IDriverEntityServerType and the registrator is looked up by IP. SetDateTime's
 * bool then becomes the ResponseCommand's Result. Exceptions are logged and answered with Result
 * false and the exception message as Error.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
  internal class SetDateTimeCommand : InputCommandBase
  {
    public SetDateTimeCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
    {
      Commands = MessageCommands.SetDateTimeToRegistrator;
      CommandType = MessageCommandType.Request;
      CommandParams = commandParams;
      Context = context;
    }

    public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

    public IClientContext Context { get; }

    public string RegistratorIP => CommandParams["RegistratorIP"].GetParamValue<string>();

    public DriverType DriverType => CommandParams["Driver"].GetParamValue<DriverType>();

    public override void DoWork(Guid guid, uint id)
    {
      try
      {
        // A direct cast, unlike as, throws InvalidCastException for a driver that is not a server
        // type, which ends in the catch; an unknown IP instead returns with no reply at all.
        if (!((IDriverEntityServerType) Context.DriversProvider.GetDriverEntity(DriverType)).Registrators
          .TryGetEntity(RegistratorIP, out var registrator))
          return;
        var result = registrator.SetDateTime();
        // Error is empty on success and a fixed error text on failure, so the receiver can check
        // Result first.
        Context.Messager.SendCommand(new ResponseCommand
        {
          Result = result,
          Error = result ? "" : "Установка времени не произведена!"
        }, guid, id, DriverType);
      }
      catch (Exception ex)
      {
        Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException,
          System.Diagnostics.EventLogEntryType.Error);
        Context.Messager.SendCommand(new ResponseCommand
        {
          Result = false,
          Error = ex.Message
        }, guid, id, DriverType);
      }
    }
  }
}
