/*
 * Shows one of a camera's video windows on command, without replying. The camera is chosen by
 * string id or by numeric index according to UseStringId. TypeofWindow is cast to WindowType to
 * pick the window. Failures are logged and not rethrown.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
  internal class ShowVideoWindowCommand : InputCommandBase
  {
    public ShowVideoWindowCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
    {
      Commands = MessageCommands.ShowVideoWindow;
      CommandType = MessageCommandType.Command;
      CommandParams = commandParams;
      Context = context;
    }

    public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

    public IClientContext Context { get; }

    public int? TypeofWindow => CommandParams["TypeofWindow"].GetParamValue<int?>();

    public string RegistratorIP => CommandParams["RegistratorIP"].GetParamValue<string>();


    /// <summary>
    /// AspectRatio and ScreenNumberMaximized are computed properties that DoWork does not read, so
    /// they are never evaluated by this command.
    /// </summary>
    public bool AspectRatio => CommandParams["AspectRatio"].GetParamValue<bool>();

    public int ScreenNumberMaximized => CommandParams["ScreenNumberMaximized"].GetParamValue<int>();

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

        // A null TypeofWindow throws at .Value before any window is touched, and a null camera
        // skips the call; the cast does not check that the number is a defined WindowType member.
        camera?.ShowWindow((WindowType) TypeofWindow.Value);
      }
      catch (Exception e)
      {
        Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, System.Diagnostics.EventLogEntryType.Error);
      }
    }
  }
}
