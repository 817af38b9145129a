/*
 * Handles an incoming request to show a live video window for one camera, reading its parameters
 * lazily from CommandParams through the properties below. DoWork drops stale requests and does
 * nothing in the driver host, finds or adds the camera through the client's DriversProvider, and
 * builds the stream description. It then asks Polyscreen for a window rectangle and either opens a
 * live window or brings the existing one forward. Any exception is logged and answered with a
 * LiveWindowCloseInfoCommand sent through the client's Messager.
 */
using System;
using System.Diagnostics;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
  /// <summary>
  /// Окно видео
  /// </summary>
  internal class ViewWindowVideoCommand : InputCommandBase
  {
    public ViewWindowVideoCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
    {
      Commands = MessageCommands.Workspace3DView;
      CommandType = MessageCommandType.Video;
      CommandParams = commandParams;
      Context = context;
    }

    /// <summary>
    /// Held only so DoWork can reach the drivers, screens and messager; a null Context makes DoWork
    /// return at once, and the catch block skips sending in that case.
    /// </summary>
    private IClientContext Context { get; }

    public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

    /// <summary>
    /// Each property converts its parameter through CommandsHelper.GetParamValue on every access,
    /// with nothing cached, so a value reflects CommandParams at the moment it is read.
    /// </summary>
    public double? Height => (CommandsHelper.GetParamValue<double?>(CommandParams["Height"]));
    public double? Width => (CommandsHelper.GetParamValue<double?>(CommandParams["Width"]));
    public double? Top => (CommandsHelper.GetParamValue<double?>(CommandParams["Top"]));
    public double? Left => (CommandsHelper.GetParamValue<double?>(CommandParams["Left"]));
    public int? TimeLimit => (CommandsHelper.GetParamValue<int?>(CommandParams["TimeLimit"]));
    public string CameraName => (CommandsHelper.GetParamValue<string>(CommandParams["CameraName"]));

    public string RegistratorIP => (CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]));

    public string Login => (CommandsHelper.GetParamValue<string>(CommandParams["Login"]));
    public string Password => (CommandsHelper.GetParamValue<string>(CommandParams["Password"]));

    public bool? IsBeginTimeLimitByEvent => (CommandsHelper.GetParamValue<bool?>(CommandParams["IsBeginTimeLimitByEvent"]));
    public int? ScreenIndex => (CommandsHelper.GetParamValue<int?>(CommandParams["ScreenIndex"]));
    public bool onTop => (CommandsHelper.GetParamValue<bool>(CommandParams["onTop"]));
    public bool AspectRatio => (CommandsHelper.GetParamValue<bool>(CommandParams["AspectRatio"]));
    public int ScreenNumberMaximized => (CommandsHelper.GetParamValue<int>(CommandParams["ScreenNumberMaximized"]));
    public DriverType DriverType => (CommandsHelper.GetParamValue<DriverType>(CommandParams["Driver"]));

    /// <summary>
    /// The stored value is read as a non-nullable DateTime and then wrapped, so a conversion
    /// failure surfaces here rather than as null.
    /// </summary>
    public DateTime? TimeStamp => (new DateTime?(CommandsHelper.GetParamValue<DateTime>(CommandParams["TimeStamp"])));

    public string LiveUrl => CommandsHelper.GetParamValue<string>(CommandParams["LiveUrl"]);
    public string StreamID => CommandsHelper.GetParamValue<string>(CommandParams["StreamID"]);

    public StreamType StreamVideoType => CommandsHelper.GetParamValue<StreamType>(CommandParams["StreamVideoType"]);

    /// <summary>
    /// Unlike the indexer reads above, these fall back to defaults when the key is absent: false
    /// for UseStringId, -1 for CameraIndex and the type default for CameraId.
    /// </summary>
    public bool UseStringId => CommandParams.ValueOrDefault("UseStringId", false);
    public int CameraIndex => CommandParams.ValueOrDefault("CameraIndex", -1);
    public string CameraId => CommandParams.ValueOrDefault<string>("CameraId");

    /// <summary>
    /// The parameter arrives as an int and is cast straight to CodecType, with CodecType.Auto used
    /// when the key is missing.
    /// </summary>
    public CodecType Codec => (CodecType)CommandParams.ValueOrDefault("Codec", (int)CodecType.Auto);

    public bool UseMainStream => CommandParams.ValueOrDefault("UseMainStream", defaultValue: false);
    /// <summary>
    /// The guid and id of the incoming message are used only to address the close notice sent from
    /// the catch block.
    /// </summary>
    public override void DoWork(Guid guid, uint id)
    {
      try
      {
        // Commands stamped more than 15 seconds ago are stale and dropped; TimeStamp is never null
        // here, so the key must exist.
        if (TimeStamp != null && TimeStamp < DateTime.Now.AddSeconds(-15))
          return;

        if (Context == null || Context.IsDriverHost)
          return;

        // A camera is looked up by id or index, and unknown cameras are added when the driver
        // allows it.
        var camera = UseStringId ? Context.DriversProvider.GetCameraById(RegistratorIP, CameraId, DriverType) : Context.DriversProvider.GetCameraByIndex(RegistratorIP, CameraIndex, DriverType);

        if (camera == null)
        {
          var driver = Context.DriversProvider.GetDriverEntity(DriverType);
          if (driver is IDriverEntityCamType)
          {
            var dev = new DeviceInfo
            {
              Password = Password,
              Login = Login,
              Name = CameraName,
              Id = CameraId,
              Driver = DriverType,
              Index = CameraIndex,
              Ip = RegistratorIP
            };
            camera = Context.DriversProvider.AddNewCamera(dev, DriverType);
          }
        }

        // Live streams carry credentials, unlike archive streams.
        var streamParams = new StreamInfo(StreamID, LiveUrl, StreamVideoType)
        {
          Login = Login,
          Password = Password,
          Codec = Codec,
          UseMainStream = UseMainStream
        };

        var polyScreen = Context.Polyscreen;
        // TimeLimit > 0 is a lifted comparison, so it passes false when TimeLimit is null or 0 and
        // true for a value such as 30.
        VideoWindowParams videoWindowParams;
        // GetRect returning false means no new window is made; the existing one is raised and its
        // time limit renewed.
        if (polyScreen.GetRect(camera.CameraIndex, RegistratorIP, TimeLimit > 0, out videoWindowParams, CameraName, DriverType))
          camera.OpenLive(videoWindowParams, streamParams);
        else
        {
          camera.ForceOnTop();
          // The raw nullable TimeLimit is passed on, so a null limit reaches UpdateWorkPeriod
          // unchanged.
          camera.UpdateWorkPeriod(TimeLimit);
        }
      }
      catch (Exception ex)
      {
        // Message, stack trace and inner exception are joined into a single error entry, so the
        // whole failure is recorded before the close notice is sent.
        Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, EventLogEntryType.Error);
        // The close notice reuses the incoming guid and id, and needs Top, Left, Width and Height
        // to be non-null.
        Context?.Messager.SendCommand(new LiveWindowCloseInfoCommand
        {
          CoordinateY = Top.Value,
          CoordinateX = Left.Value,
          Width = Width.Value,
          Height = Height.Value,
          CameraIndex = CameraIndex,
          CameraId = CameraId,
          RegistratorIP = RegistratorIP,
          RememberWindow = false,
        }, guid, id, DriverType);
      }
    }
  }
}
