/*
 * Handles a one-way command that moves a PTZ camera to a stored preset. DoWork picks the camera
 * either by string id or by numeric index on the given registrator and driver. It then calls
 * GoToPtzPreset only if that camera implements IPtzCamera. Any failure is caught and written to
 * the log, and the sender receives no reply.
 */
using System;
using System.Diagnostics;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using UniversalClient.Implements;

// ReSharper disable ParameterHidesMember

namespace UniversalClient.Messages.Commands.InputCommands
{
  /// <summary>
  /// Turns a PTZ camera to one of its stored presets; nothing is answered.
  /// </summary>
  internal class GoToPresetPTZControlCommand : InputCommandBase
  {
    public GoToPresetPTZControlCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
    {
      Commands = MessageCommands.GoToPresetPtzControl;
      CommandType = MessageCommandType.Command;
      CommandParams = commandParams;
      Context = context;
    }

    public override sealed CommandParamsDictionary<string, object> CommandParams { get; protected set; }

    public IClientContext Context { get; }

    public string RegistratorIP => CommandParams["RegistratorIP"].GetParamValue<string>();

    public string Login => CommandParams["Login"].GetParamValue<string>();

    public int? PresetNum => CommandParams["PresetNum"].GetParamValue<int?>();

    /// <summary>
    /// CameraIndex defaults to -1 and CameraId to null when absent; UseStringId, which defaults to
    /// false, decides which one is used, so lookup by index is the default path.
    /// </summary>
    public bool UseStringId => CommandParams.ValueOrDefault("UseStringId", false);

    public int CameraIndex => CommandParams.ValueOrDefault("CameraIndex", -1);

    public string CameraId => CommandParams.ValueOrDefault<string>("CameraId");

    public DriverType DriverType => CommandParams["Driver"].GetParamValue<DriverType>();

    public override void DoWork(Guid guid, uint id)
    {
      try
      {
        // A camera that is null or does not implement IPtzCamera makes the ?. below skip the call
        // without any error.
        var camera = UseStringId
          ? Context.DriversProvider.GetCameraById(RegistratorIP, CameraId, DriverType)
          : Context.DriversProvider.GetCameraByIndex(RegistratorIP, CameraIndex, DriverType);
        // A request without PresetNum throws at .Value and is only logged.
        (camera as IPtzCamera)?.GoToPtzPreset(PresetNum.Value);
      }
      catch (Exception ex)
      {
        // The log entry joins message, stack trace and inner exception with CRLF separators, and
        // the exception is not rethrown.
        Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, EventLogEntryType.Error);
      }
    }
  }
}
