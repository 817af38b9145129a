/*
 * Reads the recorder address, driver, camera key and start time from the parameter dictionary,
 * finds one camera through the drivers provider and, when it is a Camera, calls SetArchiveTime
 * with that time. Each property reads the dictionary on every access, so DoWork sees CommandParams
 * as it is at that moment, and no reply is ever sent.
 */
using System;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;

// ReSharper disable ParameterHidesMember

namespace UniversalClient.Messages.Commands.InputCommands
{
  /// <summary>
  /// Moves one camera's recorded-video playback to StartDate.
  /// </summary>
  internal class SetArchiveVideoDateTimeCommand : InputCommandBase
  {
    public SetArchiveVideoDateTimeCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
    {
      Commands = MessageCommands.SetArchiveTime;
      CommandType = MessageCommandType.Command;
      CommandParams = commandParams;
      Context = context;
    }

    public override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

    public IClientContext Context { get; }

    public string RegistratorIP => CommandParams["RegistratorIP"].GetParamValue<string>();

    /// <summary>
    /// Required key but nullable: a null value passes here and fails only at .Value in DoWork, and
    /// only when the camera is a Camera, since ?. skips evaluating the argument otherwise.
    /// </summary>
    public DateTime? StartDate => CommandParams["StartDate"].GetParamValue<DateTime?>();

    public DriverType DriverType => CommandParams["Driver"].GetParamValue<DriverType>();

    public int CameraIndex => CommandParams.ValueOrDefault("CameraIndex", -1);

    public string CameraId => CommandParams.ValueOrDefault<string>("CameraId");

    public bool UseStringId => CommandParams.ValueOrDefault("UseStringId", false);

    public override void DoWork(Guid guid, uint id)
    {
      // There is no try/catch here, so a lookup failure or a null StartDate reaches whatever calls
      // DoWork.
      var camera = UseStringId
        ? Context.DriversProvider.GetCameraById(RegistratorIP, CameraId, DriverType)
        : Context.DriversProvider.GetCameraByIndex(RegistratorIP, CameraIndex, DriverType);
      (camera as Camera)?.SetArchiveTime(StartDate.Value);
    }
  }
}
