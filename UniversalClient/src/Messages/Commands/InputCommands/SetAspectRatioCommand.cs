/*
 * Applies one aspect-ratio flag to every video source the client knows, across all drivers at
 * once. For server-type drivers it walks each registrator. For other drivers it casts to
 * IDriverEntityCamType and walks each camera. RegistratorIP and Driver are read from the
 * parameters, but DoWork does not use them to narrow the target.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
  internal class SetAspectRatioCommand : InputCommandBase
  {
    public SetAspectRatioCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
    {
      Commands = MessageCommands.SetAspectRatio;
      CommandType = MessageCommandType.Command;
      CommandParams = commandParams;
      Context = context;
    }

    public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

    public IClientContext Context { get; }

    public bool AspectRatio => CommandParams["AspectRatio"].GetParamValue<bool>();

    public string RegistratorIP => CommandParams["RegistratorIP"].GetParamValue<string>();

    public DriverType Driver => CommandParams["Driver"].GetParamValue<DriverType>();

    public override void DoWork(Guid guid, uint id)
    {
      try
      {
        foreach (var driverEntity in Context.DriversProvider.DriverEntities)
        {
          // Null entries in either collection are skipped by ?.; an exception anywhere ends the
          // whole loop, so sources after the failing one keep their previous setting.
          if (driverEntity is IDriverEntityServerType)
            foreach (var registrator in (driverEntity as IDriverEntityServerType).Registrators.GetValues())
              registrator?.SetAspectRatio(AspectRatio);
          else
            foreach (var camera in (driverEntity as IDriverEntityCamType).Camers.GetValues())
              camera?.SetAspectRatio(AspectRatio);
        }
      }
      catch (Exception e)
      {
        Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, System.Diagnostics.EventLogEntryType.Error);
      }
    }
  }
}
