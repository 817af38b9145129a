/*
 * Driver-host side device that runs control actions on its own IntDrvClass and answers state
 * requests from clients. ControlDevice dispatches by device type as the client does, but its
 * camera path has no state-change branch and its driver path handles only close-all and archive
 * playback. Wait and Restore form a pair: Wait shuts devices down, and Restore reloads them,
 * resets messenger states and relicenses. ReceiveLimit resets device states only for lists tied to
 * the two camera license ids. ProcessCommandRequest serializes a camera's state into an Answer and
 * broadcasts it through the core's net manager. Most steps write a debug message.
 */
using System;
using ESProm.Addons.NDebug.Common;
using ESProm.Bastion.IKDv2;
using ESProm.Bastion.IKDv2.Sources;
using Fors.Bastion.Com;
using Intellect.Client;
using Intellect.Common;
using Intellect.Messages;
using Newtonsoft.Json;
using IBCore = Fors.Bastion.Com.IBCore;

namespace Intellect
{
  public class DriverInstance : IBCustomDevice
  {
    private IBCore2 Core => (IBCore2)_driverClass.Core;

    public DriverInstance(int port, int socket, DriverClass driverClass)
    {
      Port = port;
      Socket = socket;
      _driverClass = driverClass;
      // IntDrvClass receives the core that DriverClass holds at this moment;
      // DriverClass.CreateInst passes itself in.
      _intDrvClass = new IntDrvClass(port, socket, Core);
      // The field was assigned just above, so this always reports True.
      Utils.SendDebugMessage(String.Format("_intDrvClass {0}", _intDrvClass != null), NDebugColor.Red);
    }

    public int Port { get; }

    public int Socket { get; }

    public IBCustomDeviceClass OwnerClass => _driverClass;

    public void CreateInit(int aPort, int aSocket, object aOwnerClass)
    {
      Utils.SendDebugMessage("CreateInit", NDebugColor.Red);
    }

    public void DestroyDone()
    {
      Utils.SendDebugMessage("DestroyDone", NDebugColor.Red);
      if (_intDrvClass != null)
      {
        // Devices are exited before Done is called, and the field is nulled. Later Wait, Restore
        // and ReceiveLimit calls then skip their work.
        _intDrvClass.ExitDevices();
        _intDrvClass.Done();
        _intDrvClass = null;
      }
    }

    public bool CanControlDevice(int aDeviceNo,
                                 int aActionCode,
                                 string AParams)
    {
      // Every action is allowed for every device, and any refusal comes later from the license
      // checks.
      return true;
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
        switch (aDevType)
        {
          case DeviceType.Driver:

            DriverActionExecute(aDevice, aActionCode, aAsource == TControlSource.tcsReaction, AParamValue);
            break;

          case DeviceType.Camera:

            CameraActionExecute(aDevice, aActionCode, aAsource == TControlSource.tcsReaction, AParamValue);
            break;

          case DeviceType.License:
            // The server license check needs an active device with at least one licensing child.
            // Only d802_CameraStateChanged is then acted on, with AParamValue parsed as an
            // integer.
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
      // True is returned even when an action threw and was only logged.
      return true;
    }

    private void CameraActionExecute(int aDevice, 
                                     int aActionCode, 
                                     Boolean isReaction, 
                                     String paramValue)
    {
      Utils.SendDebugMessage("CameraActionExecute", NDebugColor.Red);
      Boolean isLicensed = _intDrvClass.License.CheckDeviceLicense(aDevice);

      // Cameras that are unknown, not connected to the server or not licensing receive no action
      // at all.
      if (isLicensed == false)
      {
        return;
      }
      switch (aActionCode)
      {
        case (Int32)DirectiveCodes.d401_DeviceStart:

          IBAppEnviron appEnviron = (OwnerClass.Core as IBCore).AppEnviron;
          // Video is shown only when no modal form is open and the application is not minimized.
          if ((appEnviron.HaveModalForm == false) &&
              (appEnviron.AppMinimized == false) &&
              (isLicensed == true))
          {
            _intDrvClass.ShowVideo(aDevice, isReaction);
          }
          break;

        case (Int32)DirectiveCodes.d202_Play:

          // A null parameter means playback from the current time. Otherwise the text must match
          // d.MM.yyyy H:m:s.
          DateTime timeStart = (paramValue == null) ? DateTime.Now : _intDrvClass.DateTimeFromString(paramValue, "d.MM.yyyy H:m:s");
          _intDrvClass.PlayArchive(aDevice, timeStart);
          break;

        case (Int32)DirectiveCodes.d408_ShowPtz:

          _intDrvClass.ShowPtz(aDevice);
          break;

        case (Int32)DirectiveCodes.d203_VideoRequest:

          // A null or non-numeric parameter throws here, and ControlDevice logs it.
          _intDrvClass.CallPtz(aDevice, int.Parse(paramValue));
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

      }
    }

    private void DriverActionExecute(Int32 aDevice, Int32 aActionCode, Boolean isReaction, String paramValue)
    {
      Utils.SendDebugMessage("DriverActionExecute", NDebugColor.Red);
      switch (aActionCode)
      {
        // Driver action codes other than these two are ignored on the host.
        case (Int32)DirectiveCodes.d103_CloseAll:

          _intDrvClass.CloseAll();
          break;

        case (Int32)DirectiveCodes.d202_Play:

          _intDrvClass.PlayArchive(paramValue);
          break;
      }
    }

    public void Wait()
    {
      try
      {
        Utils.SendDebugMessage("Wait", NDebugColor.Red);
        // The null-conditional makes Wait after DestroyDone a no-op.
        _intDrvClass?.DoneDevices();
      }
      catch (Exception ex)
      {
        Utils.SendDebugMessage(
          $"{ex.Message}\n{ex.StackTrace}\n{ex.InnerException}", NDebugColor.Red);
      }
    }

    public void Restore()
    {
      try
      {
        Utils.SendDebugMessage("Restore", NDebugColor.Red);
        if (_intDrvClass != null)
        {
          // Runs reload, state reset and relicense in this order. An exception in one step skips
          // the steps after it and is only logged.
          _intDrvClass.ReloadDevices();
          _intDrvClass.Messenger?.ResetDeviceStates();
          _intDrvClass.Relicense();
        }
      }
      catch (Exception ex)
      {
        Utils.SendDebugMessage(
          $"{ex.Message}\n{ex.StackTrace}\n{ex.InnerException}", NDebugColor.Red);
      }
    }

    public void ReceiveLimit(uint aEntitiesListId, int aCount)
    {
      try
      {
        Utils.SendDebugMessage("ReceiveLimit", NDebugColor.Red);
        if (_intDrvClass == null) { return; }
        // The list id is mapped back to a license id through LicenseManager's registered pairs.
        // Only lists registered for CamLicenseId or ZenitCamLicenseId reset the messenger's device
        // states.
        if ((_intDrvClass.License.GetLicenseIdByListId(aEntitiesListId) != DriverConst.CamLicenseId) &&
            (_intDrvClass.License.GetLicenseIdByListId(aEntitiesListId) != DriverConst.ZenitCamLicenseId))
        {
          return;
        }

        _intDrvClass?.Messenger?.ResetDeviceStates();
      }
      catch (Exception ex)
      {
        Utils.SendDebugMessage(
          ex.Message + ex.StackTrace + ex.InnerException, NDebugColor.Red);
      }
    }

    public void ProcessCommandRequest(NetRequestType msgType, Int32 sdn, Int64 MsgId, String data)
    {
      // When the Sdn has no device, or the device is not a Camera, the method returns before
      // broadcasting, and the requester gets no reply.
      Device device = _intDrvClass.GetDeviceBySdn(sdn);
      NetMessage message = new NetMessage();
      switch (msgType)
      {
        case NetRequestType.GetDevStateRequest:
          message.MsgType = NetMsgType.Answer;
          message.DataType = NetRequestType.GetDevStateResponse;
          message.IsOk = true;
          message.HostMsgId = MsgId;

          if (!(device is Camera)) { return; }

          // The state is sent as its numeric value in text, so a state whose value is 2 is sent as
          // "2".
          message.Data = ((int)((device as Camera)?.State)).ToString();

          // The reply carries the requester's HostMsgId, which lets the client's messenger match
          // it to its pending request.
          Core.NetManager.BroadcastMessage(JsonConvert.SerializeObject(message), DriverConst.DriverId, Core.NetManager.SocketNo, false);

          return;
      }
    }

    public void UpdateLicenseLimit(uint aEntitiesListId) { }
    /// <summary>
    /// Always reports 0, whatever the device.
    /// </summary>
    public sbyte GetDeviceState(int aDevice)
    {
      return 0;
    }
    public void OnReloadGlobals() { }
    public void SetDate(DateTime aDate) { }
    public bool DeletePort(int aPort, int aSocketNo)
    {
      // Port deletion and updates are refused by returning false.
      return false;
    }
    public bool UpdatePort(int aPort, int aSocketNo)
    {
      return false;
    }
    public void Synchronize() { }

    #region private fields

    private DriverClass _driverClass;

    private IntDrvClass _intDrvClass;

    #endregion
  }
}
