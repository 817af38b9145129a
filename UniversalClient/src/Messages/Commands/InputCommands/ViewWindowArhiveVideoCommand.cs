/*
 * Handles a request to open an archive video window for a camera. DoWork does nothing on the
 * driver host. Otherwise it checks memory, finds the camera by string id or by index, and adds the
 * camera from the command's own parameters when the driver implements IDriverEntityCamType. It
 * then builds stream info and window parameters and opens the archive. When memory runs short or
 * any exception is thrown, it logs the problem and sends an ArchiveWindowCloseInfoCommand with the
 * requested geometry. The window position comes either from the requested coordinates or from
 * centring on the current screen.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Base;
using Universal.Common.Messages.Commands;
using Universal.Common.Messages.Commands.Output;
using UniversalClient.Implements;

namespace UniversalClient.Messages.Commands.InputCommands
{
  /// <summary>
  /// Окно архивного видео
  /// </summary>
  internal class ViewWindowArhiveVideoCommand : InputCommandBase
  {
    public ViewWindowArhiveVideoCommand(CommandParamsDictionary<string, object> commandParams, IClientContext context)
    {
      Commands = MessageCommands.ViewWindowArhiveVideo;
      CommandType = MessageCommandType.Video;
      CommandParams = commandParams;
      Context = context;
    }

    public sealed override CommandParamsDictionary<string, object> CommandParams { get; protected set; }

    public IClientContext Context { get; }

    /// <summary>
    /// Geometry values are nullable, but SendCloseCommand and ArchiveWindowPosition read them with
    /// .Value. Because reading .Value on a null Nullable throws InvalidOperationException, Top,
    /// Left, Width and Height must be present on those paths.
    /// </summary>
    public double? Height => (CommandsHelper.GetParamValue<double?>(CommandParams["Height"]));
    public double? Width => (CommandsHelper.GetParamValue<double?>(CommandParams["Width"]));
    public double? Top => (CommandsHelper.GetParamValue<double?>(CommandParams["Top"]));
    public double? Left => (CommandsHelper.GetParamValue<double?>(CommandParams["Left"]));
    public int? TimeLimit => (CommandsHelper.GetParamValue<int?>(CommandParams["TimeLimit"]));
    public string CameraName => (CommandsHelper.GetParamValue<string>(CommandParams["CameraName"]));
    public string StreamID => (CommandsHelper.GetParamValue<string>(CommandParams["StreamID"]));
    public DateTime? StartDate => (CommandsHelper.GetParamValue<DateTime?>(CommandParams["StartDate"]));
    public DateTime? EndDate => (CommandsHelper.GetParamValue<DateTime?>(CommandParams["EndDate"]));

    public string RegistratorIP => (CommandsHelper.GetParamValue<string>(CommandParams["RegistratorIP"]));

    public string Login => (CommandsHelper.GetParamValue<string>(CommandParams["Login"]));
    public string Password => (CommandsHelper.GetParamValue<string>(CommandParams["Password"]));
    public int? ScreenIndex => (CommandsHelper.GetParamValue<int?>(CommandParams["ScreenIndex"]));
    /// <summary>
    /// The key is the lower-case "onTop". It is checked with ContainsKey first, so a missing key
    /// means false.
    /// </summary>
    public bool OnTop => CommandParams.ContainsKey("onTop") && CommandsHelper.GetParamValue<bool>(CommandParams["onTop"]);
    public bool AspectRatio => (CommandsHelper.GetParamValue<bool>(CommandParams["AspectRatio"]));
    public int ScreenNumberMaximized => (CommandsHelper.GetParamValue<int>(CommandParams["ScreenNumberMaximized"]));
    public DriverType DriverType => (CommandsHelper.GetParamValue<DriverType>(CommandParams["Driver"]));
    public string ArchiveUrl => CommandParams.ValueOrDefault<string>("ArchiveUrl");

    public StreamType StreamVideoType => CommandsHelper.GetParamValue<StreamType>(CommandParams["StreamVideoType"]);

    /// <summary>
    /// With the default of false, the requested Left and Top are ignored and the position is
    /// computed.
    /// </summary>
    public bool ApplyPosition => CommandParams.ValueOrDefault("ApplyPosition", defaultValue: false);

    public int CameraIndex => CommandParams.ValueOrDefault("CameraIndex", -1);

    public string CameraId => CommandParams.ValueOrDefault<string>("CameraId");

    public bool UseStringId => CommandParams.ValueOrDefault("UseStringId", false);

    /// <summary>
    /// The codec is stored as an int. When the key is missing, it falls back to the integer value
    /// of CodecType.Auto before the cast back to the enum.
    /// </summary>
    public CodecType Codec => (CodecType) CommandParams.ValueOrDefault("Codec", (int) CodecType.Auto);

    private void SendCloseCommand(DriverType driverType)
    {
      var cmd = new ArchiveWindowCloseInfoCommand
      {
        CoordinateY = Top.Value,
        CoordinateX = Left.Value,
        Width = Width.Value,
        Height = Height.Value,
        CameraIndex = CameraIndex,
        CameraId = CameraId,
        RegistratorIP = RegistratorIP,
        RememberWindow = false,
      };
      // The close notice uses a fresh Guid and the messager's next message id, not the ones of the
      // incoming command.
      Context.Messager.SendCommand(cmd, Guid.NewGuid(), Context.Messager.NextMsgId, driverType);
    }

    public override void DoWork(Guid guid, uint id)
    {
      try
      {
        if (Context.IsDriverHost)
          return;

        // The branch taken when memory is not enough starts at the else block below.
        if (Context.CheckMemoryEnough())
        {
          // UseStringId decides whether the camera is looked up by CameraId or by CameraIndex.
          var camera = UseStringId ? Context.DriversProvider.GetCameraById(RegistratorIP, CameraId, DriverType) : Context.DriversProvider.GetCameraByIndex(RegistratorIP, CameraIndex, DriverType);

          if (camera == null)
          {
            var driver = Context.DriversProvider.GetDriverEntity(DriverType);
            // Only drivers implementing IDriverEntityCamType can add a camera from the command's
            // device info. For other drivers, an unknown camera ends the command silently.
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
            else
              return;
          }

          // AddNewCamera can still yield null, and in that case no archive window is opened.
          if (camera == null)
            return;
          
          var archParams = new StreamInfo(StreamID, ArchiveUrl, StreamVideoType)
          {
              Codec = Codec
          };

          var pos = ArchiveWindowPosition();
          // pos.Y is passed where Top belongs and pos.X where Left belongs. StartDate.Value
          // requires a start date to be present.
          camera.OpenArchive(new VideoWindowParams(Height, Width, pos.Y, pos.X, TimeLimit, ScreenIndex, OnTop,
            AspectRatio, ScreenNumberMaximized, CameraName, StartDate.Value, DriverType), archParams);

        }

        else
        {
          // On the low-memory path, the tray text is set and the error is logged before the close
          // notice is sent.
          Context.SetNotifyIconText("Достигнут предел потребляемых ресурсов. Видеоклиент будет перезапущен.");
          Logger.WriteEntry(DateTime.Now + " Достигнут предел потребляемых ресурсов. Видеоклиент будет перезапущен.",
            EventLogEntryType.Error);
          SendCloseCommand(DriverType);
        }
      }
      catch (Exception ex)
      {
        // The message, stack trace and inner exception are logged together, and then a close
        // notice is sent so the requester learns that the window was not opened.
        Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, EventLogEntryType.Error);
        SendCloseCommand(DriverType);
      }
    }

    private Point ArchiveWindowPosition()
    {
      // The requested corner is used only when ApplyPosition is set and the point lies on an
      // existing screen. Otherwise the position falls through to auto-arrangement.
      if (ApplyPosition)
      {
        if (Polyscreen.ScreenExist((int) Left.Value, (int) Top.Value))
          return new Point((int) Left.Value, (int) Top.Value);
      }

      var polyscreen = App.ClientContext.Polyscreen;
      // When auto-arrangement is off, every window is placed at the fixed point (100, 100).
      if (!polyscreen.AutoArrangeEnabled)
        return new Point(100, 100);
      var screen = polyscreen.GetCurrentScreen((int) polyscreen.MonitorNumber);
      // This centres the archive window on the screen with integer division. For example, a screen
      // with Left 1920 and Width 1920 and a window 800 wide gives x = 1920 + 960 - 400 = 2480.
      var x = screen.Bounds.Left + screen.Bounds.Width / 2 - CommonHelper.ArchiveWindowWidth / 2;
      var y = screen.Bounds.Top + screen.Bounds.Height / 2 - CommonHelper.ArchiveWindowHeight / 2;
      return new Point(x, y);
    }
  }
}
