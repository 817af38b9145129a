/*
 * Walks every driver entity of the drivers provider and pushes the onTop flag to each: server-type
 * drivers hand it to all their recorders' video windows, and any other driver hands it to all its
 * cameras. RegistratorIP and DriverType are exposed, but DoWork reads neither. Exceptions are
 * logged, and no reply is sent.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
  /// <summary>
  /// Sets or clears always-on-top for the video windows of every driver, whatever the
  /// RegistratorIP.
  /// </summary>
  internal class SetWindowsTopMostCommand : InputCommandBase
  {
    public SetWindowsTopMostCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
    {
      Commands = MessageCommands.SetWindowsTopMost;
      CommandType = MessageCommandType.Command;
      CommandParams = commandParams;
      Context = context;
    }

    public override sealed CommandParamsDictionary<string, object> CommandParams { get; protected set; }

    public IClientContext Context { get; }

    /// <summary>
    /// Unlike the other commands, Driver is optional here and gets the enum default when absent.
    /// </summary>
    public DriverType DriverType => CommandParams.ValueOrDefault<DriverType>("Driver");

    public bool onTop => CommandParams["onTop"].GetParamValue<bool>();
    public string RegistratorIP => CommandParams["RegistratorIP"].GetParamValue<string>();

    public override void DoWork(Guid guid, uint id)
    {
      try
      {
        foreach (var driverEntity in Context.DriversProvider.DriverEntities)
        {
          // The non-server branch uses ?. on the cast and on Camers, yet a null result still makes
          // foreach throw, ending the loop for the remaining drivers; null recorders or cameras
          // inside a collection are skipped.
          if (driverEntity is IDriverEntityServerType)
            foreach (var registrator in (driverEntity as IDriverEntityServerType).Registrators.GetValues())
              registrator?.SetWindowsVideoTopMost(onTop);
          else
            foreach (var camera in (driverEntity as IDriverEntityCamType)?.Camers?.GetValues())
              camera?.SetTopMost(onTop);
        }
      }
      catch (Exception e)
      {
        Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, System.Diagnostics.EventLogEntryType.Error);
      }
    }
  }
}
