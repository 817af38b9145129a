/*
 * COM-visible device class that holds the host core and builds the driver's two sides: a
 * DriverInstance on the driver host and a DriverClient on a client. ReceiveNetString decodes JSON
 * network strings and routes them. On the driver host with an instance, state requests are
 * answered through the instance. Otherwise, answers go to the client's messenger and state pushes
 * are raised on ChangeCamState, which each DriverClient subscribes to when it is built. Remote
 * control, window and menu calls forward to the client, so CreateClient must run before them.
 */
using System;
using System.Runtime.InteropServices;
using ESProm.Addons.NDebug.Common;
using ESProm.Bastion.IKDv2;
using ESProm.Bastion.IKDv2.Sources;
using Fors.Bastion.Com;
using Intellect.Common;
using Intellect.Messages;
using Microsoft.Win32;
using Newtonsoft.Json;
using IBCore = Fors.Bastion.Com.IBCore;

namespace Intellect
{
  [Guid("AE739073-1BD6-41DC-9788-20F98145E52A")]
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.None)]
  public class DriverClass : IBCustomDeviceClass
  {
    private IBCore _core;
    private DriverClient _client;
    private DriverInstance _instance;
    /// <summary>
    /// Raised on a thread-pool task with the incoming message's Data string; every DriverClient
    /// built by CreateClient subscribes to it in its constructor.
    /// </summary>
    public EventHandler<String> ChangeCamState;
    public object Core
    {
      get => _core;
      // The cast means anything assigned here must implement IBCore, or the assignment throws.
      set => _core = (IBCore)value;
    }

    public int DRIVERID
    {
      get => DriverConst.DriverId;
      // Assigned values are discarded, so the reported id always comes from DriverConst.DriverId.
      set => _ = value;
    }

    public object CreateInst(int aPort, int aSocket)
    {
      // Only the most recent instance is kept, and ReceiveNetString needs it to answer state
      // requests on the driver host.
      _instance = new DriverInstance(aPort, aSocket, this);
      return _instance;
    }

    public void InitDriverClass() { }

    public void DoneDriverClass()
    {
    }

    public void ReceiveNetString(string aStr, int aClientHostId)
    {
      try
      {
        // A malformed string, or one that deserializes to null, throws in the code below; the
        // catch only logs the raw string with the client host id.
        NetMessage msg = JsonConvert.DeserializeObject<NetMessage>(aStr);

        //Клиент DRIVER/Сервер TRUE
        if ((_core as IBCore4).IsDriverHost() &&
            _instance != null)
        {
          // On the driver host only GetDevStateRequest is handled. The device is looked up by Sdn,
          // and an unknown Sdn is ignored without a reply.
          switch (msg.DataType)
          {
            case NetRequestType.GetDevStateRequest:
              IBSubDevice device = _core.DeviceManager.GetSubDeviceBySdn(msg.Sdn);

              if (device == null) return;
               
              _instance.ProcessCommandRequest(NetRequestType.GetDevStateRequest, msg.Sdn, msg.HostMsgId, device.State.ToString());
               
              return;
          }
        }
        else if (msg.DataType == NetRequestType.SetDevState ||
                 msg.DataType == NetRequestType.GetDevStateResponse)
        {
          // Дождемся инициализации устройств в драйвере
          if (_client != null)
          {
            // Answer messages complete a pending request in the client's messenger. Anything else
            // is a state push for a known Sdn.
            switch (msg.MsgType)
            {
              case NetMsgType.Answer:
                _client.ProcessServerResponse(msg);
                break;
              default:
                if (_core.DeviceManager.GetSubDeviceBySdn(msg.Sdn) == null) { return; }
                // The event is raised on a separate task, so its handler does not run inside this
                // network callback.
                System.Threading.Tasks.Task.Run(()=> ChangeCamState?.Invoke(this, msg.Data));
                break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Utils.SendDebugMessage("Incom message on client (oldCommand): " + aStr + ". Device " + aClientHostId, NDebugColor.Red);
      }
    }

    public bool RemoteControlDevice(int aDevice,
                                    int aDevType,
                                    int aActionCode,
                                    string aUserName,
                                    TControlSource aAsource,
                                    string AParamValue)
    {
      // _client is assigned only in CreateClient, so that call must come first.
      return _client.ControlDevice(aDevice, aDevType, aActionCode, aUserName, aAsource, AParamValue);
    }
    public void DrvWindows(int AAction)
    {
      // Any positive action code shows the windows, and zero or a negative code hides them.
      _client.ShowWindows(AAction > 0);
    }

    public IBNetDriver CreateClient(int aPort, int aSocket)
    {
      _client = new DriverClient(aPort, aSocket, this);
      // LoadConfig logs and swallows load errors, so the client is returned even when device
      // loading failed.
      _client.LoadConfig();
      return _client;
    }

    public void DestroyClient(int aPort, int aSocket)
    {
      // По непонятной причине при отключении обоих мониторингов в выгрузку драйвера не заходит поэтому выгрузка не в destroyclient
    }

    public void UpdateLicenseObject(int AObjectID, bool aFlag)
    {
    }

    public string GetNetActionListName(int aPort, int aSocket)
    {
      return DriverConst.ActionListName;
    }

    public void OnDBConnectionLost() { }
    public void OnDBConnectionRestore() { }
    public void OnDrvServerConnectionLost(int aPort, int aSocket) { }
    public void OnDrvServerConnectionRestore(int aPort, int aSocket) { }

    public bool GetIsSingleDriverMenu()
    {
      return true;
    }

    public int GetDeviceNoForMenu()
    {
      // The client's port is used as the device number for the single driver menu.
      return _client.Port;
    }

    public void ReloadConfig(int aDeviceNo)
    {
      // Does nothing when no client has been created.
      _client?.ReloadConfig();
    }

    public void OnUpdateDrvList(ushort aDrvOperation, bool aNoReload) { }
  }
}
