/*
 * Hides one of a camera's video windows on command, without replying. The camera is found by
 * string id or by numeric index, as chosen by UseStringId. TypeofWindow is then cast to WindowType
 * to pick which window to hide. Errors, including a missing TypeofWindow, are logged and
 * swallowed.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
  internal class HideVideoWindowCommand : InputCommandBase
  {
    public HideVideoWindowCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
    {
      Commands = MessageCommands.HideVideoWindow;
      CommandType = MessageCommandType.Command;
      CommandParams = commandParams;
      Context = context;
    }

    public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

    public IClientContext Context { get; }

    /// <summary>
    /// Read as a nullable int; when it holds null, the .Value in DoWork throws
    /// InvalidOperationException, which the catch logs.
    /// </summary>
    public int? TypeofWindow => CommandParams["TypeofWindow"].GetParamValue<int?>();

    public string RegistratorIP => CommandParams["RegistratorIP"].GetParamValue<string>();

    public DriverType DriverType => CommandParams["Driver"].GetParamValue<DriverType>();

    public int CameraIndex => CommandParams.ValueOrDefault("CameraIndex", -1);

    public string CameraId => CommandParams.ValueOrDefault<string>("CameraId");

    public bool UseStringId => CommandParams.ValueOrDefault("UseStringId", false);

    public override void DoWork(Guid guid, uint id)
    {
      try
      {
        var camera = UseStringId
          ? Context.DriversProvider.GetCameraById(RegistratorIP, CameraId, DriverType)
          : Context.DriversProvider.GetCameraByIndex(RegistratorIP, CameraIndex, DriverType);

        // The cast does not check that the number is a defined WindowType member, and a null
        // camera skips the call.
        camera?.HideWindow((WindowType) TypeofWindow.Value);
      }
      catch (Exception e)
      {
        Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, System.Diagnostics.EventLogEntryType.Error);
      }
    }
  }
}
