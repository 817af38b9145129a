// Stand-in for the Bastion host's COM SDK (Fors.Bastion.Com, ESProm.Bastion.IKDv2,
// ESProm.Addons.NDebug.Common): only the types and members that the Intellect driver (004)
// implements or calls, written from those callers. Values of the enums are this stand-in's own.
using System;

namespace Fors.Bastion.Com
{
    /// <summary>The driver's class object: the host sets Core, then creates the server side or a workstation.</summary>
    public interface IBCustomDeviceClass
    {
        object Core { get; set; }
        int DRIVERID { get; set; }
        object CreateInst(int aPort, int aSocket);
        void InitDriverClass();
        void DoneDriverClass();
        void ReceiveNetString(string aStr, int aClientHostId);
        bool RemoteControlDevice(int aDevice, int aDevType, int aActionCode, string aUserName, TControlSource aAsource, string AParamValue);
        void DrvWindows(int AAction);
        IBNetDriver CreateClient(int aPort, int aSocket);
        void DestroyClient(int aPort, int aSocket);
        void UpdateLicenseObject(int AObjectID, bool aFlag);
        string GetNetActionListName(int aPort, int aSocket);
        void OnDBConnectionLost();
        void OnDBConnectionRestore();
        void OnDrvServerConnectionLost(int aPort, int aSocket);
        void OnDrvServerConnectionRestore(int aPort, int aSocket);
        bool GetIsSingleDriverMenu();
        int GetDeviceNoForMenu();
        void ReloadConfig(int aDeviceNo);
        void OnUpdateDrvList(ushort aDrvOperation, bool aNoReload);
    }

    /// <summary>The workstation side of a driver port.</summary>
    public interface IBNetDriver
    {
        int Port { get; }
        int Socket { get; }
        IBCustomDeviceClass OwnerClass { get; }
        void CreateInit(int aPort, int aSocket, object aDriverClass);
        void DestroyDone();
        bool ControlDevice(int aDevice, int aDevType, int aActionCode, string aUserName, TControlSource aAsource, string AParamValue);
        void UpdateLicenseObject(int AObjectID, bool aFlag);
        void ReceiveLimit(int AModuleCID, int aCount);
    }

    /// <summary>The server side of a driver port.</summary>
    public interface IBCustomDevice
    {
        int Port { get; }
        int Socket { get; }
        IBCustomDeviceClass OwnerClass { get; }
        void CreateInit(int aPort, int aSocket, object aOwnerClass);
        void DestroyDone();
        bool CanControlDevice(int aDeviceNo, int aActionCode, string AParams);
        bool ControlDevice(int aDevice, int aDevType, int aActionCode, string aUserName, TControlSource aAsource, string AParamValue);
        void Wait();
        void Restore();
        void ReceiveLimit(uint aEntitiesListId, int aCount);
        void UpdateLicenseLimit(uint aEntitiesListId);
        sbyte GetDeviceState(int aDevice);
        void OnReloadGlobals();
        void SetDate(DateTime aDate);
        bool DeletePort(int aPort, int aSocketNo);
        bool UpdatePort(int aPort, int aSocketNo);
        void Synchronize();
    }

    public interface IBDriverInfo2
    {
        int DRIVERID { get; }
        Guid DriverClassCLSID { get; }
    }

    public interface IBCore
    {
        IBAppEnviron AppEnviron { get; }
        IBDeviceManager DeviceManager { get; }
        IBEventManager EventManager { get; }
        IBNetManager NetManager { get; }
    }

    public interface IBAppEnviron
    {
        bool HaveModalForm { get; }
        bool AppMinimized { get; }
        int MainWnd { get; }
    }

    public interface IBDeviceManager
    {
        IBSubDevice GetSubDeviceBySdn(int sdn);
        IBSubDevice GetDriverDevice(int port);
    }

    public interface IBEventManager
    {
        IBMsgRecord CreateMessage(int sdn, int code);
        void ProcessMessage(IBMsgRecord msg);
    }

    public interface IBNetManager
    {
        int SocketNo { get; }
        void BroadcastMessage(string data, int driverId, int socketNo, bool toSelf);
    }

    public interface IBSubDevice
    {
        int SDN { get; }
        int DevType { get; }
        string Name { get; set; }
        bool IsActive { get; set; }
        bool IsLicensing { get; }
        int State { get; set; }
        int Address { get; set; }
        bool Visible { get; set; }
        object SpecificParams { get; }
        object Childs { get; }
        IBSubDevice AddChild(int devType, bool isInternal);
        void RemoveChild(IBSubDevice child);
    }

    public interface IBSpecificParams
    {
        bool ReadBool(string name, bool def);
        void WriteBool(string name, bool value);
        int ReadInt(string name, int def);
        void WriteInt(string name, int value);
        string ReadStr(string name, string def);
        void WriteStr(string name, string value);
    }

    public interface IBUnknownList
    {
        int Count { get; }
        object this[int index] { get; }
    }

    public interface IBMsgRecord
    {
        int Code { get; }
        DateTime Time { get; set; }
        string DetectedStr { get; set; }
        int State { get; set; }
    }

    public enum IBDeviceTypes
    {
        Camera = 1,
        // The recorders (the driver's servers) are virtual devices of the host.
        Virtual = 26
    }

    public enum TControlSource
    {
        tcsOperator,
        tcsReaction
    }
}

namespace ESProm.Bastion.IKDv2
{
    using Fors.Bastion.Com;

    public interface IBCore2 : IBCore
    {
        IBLicenseManager LicenseManager { get; }
    }

    public interface IBCore3 : IBCore2
    {
        IBLockManager LockManager { get; }
    }

    public interface IBCore4 : IBCore3
    {
        bool IsDriverHost();
    }

    /// <summary>Licence lists: a module per licence id, its entities, and a request for the licence.</summary>
    public interface IBLicenseManager
    {
        uint RegisterModule(uint licenseId, uint port);
        void UnRegisterModule(uint listId);
        void AddEntitiyToList(uint listId, uint sdn);
        void ClearEntitiesList(uint listId);
        void GetLicense(uint listId);
    }

    public interface IBLockManager
    {
        bool LockDevices(int driverId, out int lockId, out string sysMessage);
        void Unlock(int lockId);
    }

    public interface IBDeviceManager3 : IBDeviceManager
    {
        IBUnknownList LogicDeviceListByDriverID(int driverId);
        IBUnknownList CloneLogicDevices(IBUnknownList list, Sources.CloneFlags flags);
        void SaveLogicDeviceList(IBUnknownList list);
    }

    public interface IBSubDevice3
    {
        IBDevTypeInfo DevType { get; }
    }

    public interface IBDevTypeInfo
    {
        IBDevTypeMessages Messages { get; }
    }

    public interface IBDevTypeMessages
    {
        IBDevTypeMessage MessageByCode(int code);
    }

    public interface IBDevTypeMessage
    {
        int NewState { get; }
    }

    public interface IBSubDeviceExtendedState
    {
        bool IsServerConnected { get; }
        int AddState(int state, DateTime time);
    }

    public interface IBMsgRecord2
    {
        void AttachImage(IntPtr image, int length);
    }

    public enum IBCameraStates
    {
        cOutLimit = 4,
        cRecording = 5
    }

    public enum IBDeviceStates
    {
        fault = 5
    }

    public enum DirectiveCodes
    {
        d101_ShowConfig = 101,
        d102_ShowAll = 102,
        d103_CloseAll = 103,
        d104_SelectAll = 104,
        d202_Play = 202,
        d203_VideoRequest = 203,
        d401_DeviceStart = 401,
        d408_ShowPtz = 408,
        d501_VideoRecordStart = 501,
        d505_VideoRecordStop = 505,
        d802_CameraStateChanged = 802,
        d830_RecordVideoFragment = 830
    }
}

namespace ESProm.Bastion.IKDv2.Devices
{
    public interface IBSubDevice2
    {
        Fors.Bastion.Com.IBUnknownList InternalChildrenList { get; }
    }
}

namespace ESProm.Bastion.IKDv2.Sources
{
    [Flags]
    public enum CloneFlags
    {
        LD_INCLUDE_NESTED = 1,
        LD_INCLUDE_NLINKED = 2
    }
}

namespace ESProm.Addons.NDebug.Common
{
    public enum NDebugColor
    {
        Black,
        Red
    }

    /// <summary>The host's debug console: the host decides where the text goes.</summary>
    public static class NDebugConsole
    {
        public static Action<string, NDebugColor> Output = (text, color) => Console.WriteLine("[debug] " + text);

        public static void Write(string text, NDebugColor color) => Output(text, color);
    }
}
