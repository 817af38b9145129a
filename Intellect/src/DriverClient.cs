/*
 * Client-side network driver that turns host control actions into calls on an IntDrvClass built
 * for the same port and socket. ControlDevice dispatches by device type. Driver actions run
 * directly, camera actions are gated by the device license check, and license-type actions are
 * gated by the server license check. Exceptions in every branch are logged, and the call still
 * reports true. State pushes from DriverClass.ChangeCamState are deserialized to CamObjState and
 * fed back through the camera path as d802_CameraStateChanged. Server answers are handed to the
 * IntDrvClass messenger.
 */
using System;
using System.Net.Http;
using ESProm.Addons.NDebug.Common;
using ESProm.Bastion.IKDv2;
using Fors.Bastion.Com;
using Intellect.Client;
using Intellect.Common;
using Intellect.Messages;
using Newtonsoft.Json;
using IBCore = Fors.Bastion.Com.IBCore;

namespace Intellect
{
  public class DriverClient : IBNetDriver
  {
    private readonly DriverClass _driverClass;

    private IntDrvClass _intDrvClass;

    public DriverClient(int port, int socket, DriverClass driverClass)
    {
      Port = port;
      Socket = socket;
      _driverClass = driverClass;
      // Core is read through _driverClass, so IntDrvClass receives whatever core the DriverClass
      // holds when CreateClient runs.
      _intDrvClass = new IntDrvClass(port, socket, Core);
      // Every state push raised by DriverClass reaches this client through OnStateChange.
      _driverClass.ChangeCamState += OnStateChange;
    }

    /// <summary>
    /// The property casts on each access, so it always reflects the core currently held by
    /// DriverClass.
    /// </summary>
    private IBCore2 Core => (IBCore2)_driverClass.Core;

    public int Port { get; }

    public int Socket { get; }

    public IBCustomDeviceClass OwnerClass => _driverClass;

    public void CreateInit(int aPort, int aSocket, object aDriverClass)
    {
      // Host init only reloads devices. The first load happens in LoadConfig, which
      // DriverClass.CreateClient calls.
      ReloadConfig();
    }

    public void ReloadConfig()
    {
      _intDrvClass.ReloadDevices();
    }

    public void LoadConfig()
    {
      try
      {
        _intDrvClass.LoadDevices();
      }
      catch (Exception ex)
      {
        Utils.SendDebugMessage(
          $"{ex.Message}{ex.StackTrace}{ex.InnerException}", NDebugColor.Red);
      }
    }

    public void DestroyDone()
    {
      // Devices are exited before Done is called. The field is then nulled so that a second call
      // does nothing.
      if (_intDrvClass != null)
      {
        _intDrvClass.ExitDevices();
        _intDrvClass.Done();
        _intDrvClass = null;
      }
    }


    private void OnStateChange(object sender, string msg)
    {
      // A malformed msg throws here, on the task started by DriverClass. The change is routed as a
      // non-reaction camera action, so it still passes the device license check before
      // SetCamStateFromEvent applies it.
      CamObjState state = JsonConvert.DeserializeObject<CamObjState>(msg);
      CameraActionExecute(state.Sdn, (int)DirectiveCodes.d802_CameraStateChanged, false, msg);
    }
    public bool ControlDevice(int aDevice,
                              int aDevType,
                              int aActionCode,
                              string aUserName,
                              TControlSource aAsource,
                              string AParamValue)
    {
      try
      {
        // Device types not matched below are ignored, and the method still returns true.
        switch (aDevType)
        {
          case DeviceType.Driver:

            DriverActionExecute(aDevice, aActionCode, aAsource == TControlSource.tcsReaction, AParamValue);
            break;

          case DeviceType.Camera:

            CameraActionExecute(aDevice, aActionCode, aAsource == TControlSource.tcsReaction, AParamValue);
            break;

          case DeviceType.License:
            // For license-type devices only d802_CameraStateChanged is acted on, with AParamValue
            // parsed as an integer. A null or non-numeric value throws and is logged by the catch.
            if (_intDrvClass.License.CheckServerLicense(aDevice))
            {
              if (aActionCode == (int)DirectiveCodes.d802_CameraStateChanged)
              {
                _intDrvClass.UserActionExecute(aDevice, Int32.Parse(AParamValue));
              }
            }
            break;
        }
      }
      catch (Exception ex)
      {
        Utils.SendDebugMessage(
          $"{ex.Message}\n{ex.StackTrace}\n{ex.InnerException}", NDebugColor.Red);
      }
      // True is returned whatever the outcome, including caught failures.
      return true;
    }

    public void ProcessServerResponse(NetMessage msg)
    {
      _intDrvClass.Messenger.ProcessServerResponse(msg);
    }

    #region Report to server

    private void CameraActionExecute(Int32 aDevice, Int32 aActionCode, Boolean isReaction, String paramValue)
    {
      // Every camera action, state changes included, is dropped when the device is unknown, not
      // server-connected or not licensing.
      Boolean isLicensed = _intDrvClass.License.CheckDeviceLicense(aDevice);

      if (isLicensed == false)
      {
        return;
      }

      switch (aActionCode)
      {
        case (Int32)DirectiveCodes.d401_DeviceStart:
          IBAppEnviron appEnviron = (OwnerClass.Core as IBCore).AppEnviron;
          // The video window opens only when no modal form is shown and the application is not
          // minimized. isLicensed is already known to be true at this point.
          if ((appEnviron.HaveModalForm == false) && (appEnviron.AppMinimized == false) && (isLicensed == true))
          {
            _intDrvClass.ShowVideo(aDevice, isReaction);
          }
          break;

        case (Int32)DirectiveCodes.d202_Play:

          // A null parameter plays from the current time. Any other value is parsed with the
          // pattern d.MM.yyyy H:m:s, with single-digit day, hour, minute and second allowed.
          DateTime timeStart = paramValue == null
            ? DateTime.Now
            : _intDrvClass.DateTimeFromString(paramValue, "d.MM.yyyy H:m:s");
          _intDrvClass.PlayArchive(aDevice, timeStart);
          break;

        case (Int32)DirectiveCodes.d408_ShowPtz:

          _intDrvClass.ShowPtz(aDevice);
          break;

        case (Int32)DirectiveCodes.d203_VideoRequest:

          // paramValue must be an integer string; null or text throws, and ControlDevice logs it.
          _intDrvClass.CallPtz(aDevice, Int32.Parse(paramValue));
          break;

        case (Int32)DirectiveCodes.d830_RecordVideoFragment:

          _intDrvClass.RecordFragment(aDevice);
          break;

        case (Int32)DirectiveCodes.d501_VideoRecordStart:

          _intDrvClass.StartRecord(aDevice);
          break;

        case (Int32)DirectiveCodes.d505_VideoRecordStop:

          _intDrvClass.StopRecord(aDevice);
          break;

        case (Int32)DirectiveCodes.d802_CameraStateChanged:

          _intDrvClass.SetCamStateFromEvent(aDevice, paramValue);
          break;
      }
    }

    private void DriverActionExecute(Int32 aDevice, Int32 aActionCode, Boolean isReaction, String paramValue)
    {
      switch (aActionCode)
      {
        case (Int32)DirectiveCodes.d101_ShowConfig:

          _intDrvClass.ShowConfig();
          break;

        case (Int32)DirectiveCodes.d102_ShowAll:

          // These throws, like the one below, are caught in ControlDevice and only logged, so the
          // host still receives true.
          throw new NotImplementedException("DriverActionCode.ShowAll");

        case (Int32)DirectiveCodes.d104_SelectAll:

          throw new NotImplementedException("DriverActionCode.SelectAll");

        case (Int32)DirectiveCodes.d103_CloseAll:

          _intDrvClass.CloseAll();
          break;

        case (Int32)DirectiveCodes.d202_Play:

          _intDrvClass.PlayArchive(paramValue);
          break;
      }
    }

    #endregion

    public void ShowWindows(Boolean visible)
    {
      try
      {
        // A failure to show or hide the windows is logged and not propagated to DrvWindows.
        _intDrvClass.ShowAll(visible);
      }
      catch (Exception ex)
      {
        Utils.SendDebugMessage(
          $"{ex.Message}\n{ex.StackTrace}\n{ex.InnerException}", NDebugColor.Red);
      }
    }


    public void UpdateLicenseObject(int AObjectID, Boolean aFlag)
    {
    }
    public void ReceiveLimit(int AModuleCID, int aCount)
    {
    }
  }
}
