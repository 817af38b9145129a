/*
 * Groups driver devices by license id, registers one licensing list per license with the core, and
 * requests licenses for those lists. It also answers license checks against the core's device
 * tree. Relicense first unregisters and clears every list it registered before, then rebuilds the
 * map recursively. A device under an inactive registrator or under a camera with analytics off is
 * skipped along with its nested devices. Registered pairs are kept in a lock-guarded list, so
 * GetLicenseIdByListId can map a list id back to its license id.
 */
using Intellect.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using ESProm.Bastion.IKDv2;
using Fors.Bastion.Com;

namespace Intellect
{
  /// <summary>
  /// Предоставляет интерфейс управления лицензиями объекта драйвера
  /// </summary>
  internal class LicenseManager
  {
    internal LicenseManager(IBCore2 core, UInt32 port)
    {
      _core = core;
      Port = port;
    }

    public UInt32 Port { get; }

    /// <summary>
    /// Высвобождение ресурсов
    /// </summary>
    public void Dispose()
    {
      // Clearing under the lock keeps GetLicenseIdByListId from seeing the list mid-change.
      // Nulling _core makes later Relicense calls return at once.
      lock (_licensePairList)
      {
        _licensePairList.Clear();
      }

      _core = null;
    }

    /// <summary>
    /// Перепрошивает лицензии и перерегистрирует все устройства.
    /// </summary>
    public void Relicense(IEnumerable<DeviceModel> devices)
    {
      // A failure anywhere ends the remaining registrations silently, and pairs added before the
      // failure stay in the list.
      try
      {
        if (_core == null)
        {
          return;
        }

        lock (_licensePairList)
        {
          if (_licensePairList.Count > 0)
          {
            foreach (LicenseManager.LicensePair licensePair in _licensePairList)
            {
              // Освобождение лицензии и удаления списка не должны через раз проваливаться.
              _core.LicenseManager?.UnRegisterModule(licensePair.ListId);
              _core.LicenseManager?.ClearEntitiesList(licensePair.ListId);
              // Dispose empties the device list that belonged to the previous map.
              licensePair.Dispose();
            }
            _licensePairList.Clear();
          }
        }

        //Получаем карту устройств привязанных к сервер км
        Dictionary<UInt32, List<DeviceModel>> licenseMap = GetLicenseMap(devices);

        //Регистрируем новые
        foreach (UInt32 license in licenseMap.Keys)
        {
          // Each license id gets its own list id from the core, bound to this driver's port.
          UInt32 listid = _core.LicenseManager.RegisterModule(license, Port);

          //Запоминаем пары uint <-> List<DeviceModel>
          LicenseManager.LicensePair licensePair = new LicenseManager.LicensePair(listid, licenseMap[license], license);

          //Добавляем в список устройств которые привязаны к серверу(дереву устройств)
          licensePair.Devices?.ForEach(x => _core.LicenseManager.AddEntitiyToList(listid, (UInt32)x.SDN));

          //Запрашиваем лицензии
          _core.LicenseManager.GetLicense(licensePair.ListId);

          // The lock is taken for each add, so lookups during registration see the pairs added so
          // far.
          lock (_licensePairList)
          {
            _licensePairList.Add(licensePair);
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Группировка по лицензиям(uint <-> List<DeviceModel>)
    /// </summary>
    private Dictionary<UInt32, List<DeviceModel>> GetLicenseMap(IEnumerable<DeviceModel> devices)
    {
      Dictionary<UInt32, List<DeviceModel>> licenseMap = new Dictionary<uint, List<DeviceModel>>();

      RecursiveInitLicenseMap(licenseMap, devices);

      return licenseMap;
    }

    private static Boolean FilterInitLicense(DeviceModel device)
    {
      // Returning true excludes a device whose parent is an inactive registrator or a camera with
      // analytics disabled.
      if (device.Parent is RegistratorModel && device.Parent.IsActive == false)
      {
        return true;
      }

      if (device.Parent is CameraModel cam && cam.AnalyticEnabled == false)
      {
        return true;
      }

      return false;
    }

    private void RecursiveInitLicenseMap(IDictionary<UInt32, List<DeviceModel>> licenseMap, IEnumerable<DeviceModel> devicesList)
    {
      if (devicesList == null)
      {
        return;
      }

      // Null entries are skipped, and excluded devices are skipped together with their nested
      // devices. Included devices recurse into NestedDeviceList whether or not they carry a
      // license id. For example, a registrator with license id 0 that holds two cameras of license
      // id 5 yields the single entry 5 -> [cam1, cam2].
      foreach (DeviceModel device in devicesList.Where(x => x != null))
      {
        if (FilterInitLicense(device) == false)
        {
          //Проверка нужно ли регистрировать устройство на модуль лицензий
          if (device.GetLicenseId() > 0)
          {
            //Записываем ключ-значение {uint<->List<Device>}
            AddValueToMap(licenseMap, device);
          }

          RecursiveInitLicenseMap(licenseMap, device.NestedDeviceList);
        }
      }
    }

    private void AddValueToMap(IDictionary<UInt32, List<DeviceModel>> licenseMap, DeviceModel value)
    {
      if (value == null)
      {
        return;
      }

      // Devices sharing a license id are appended to one list in traversal order. The first device
      // with a new id creates that id's list.
      if (licenseMap.TryGetValue(value.GetLicenseId(), out List<DeviceModel> list))
      {
        list.Add(value);
      }
      else
      {
        licenseMap.Add(value.GetLicenseId(), new List<DeviceModel>() { value });
      }
    }

    /// <summary>
    /// Получить серверную лицензию
    /// </summary>
    public Boolean CheckServerLicense(Int32 sdn)
    {
      // True only when the device exists, is active and has a Childs list holding at least one
      // licensing child. A Childs value that is not an IBUnknownList yields false.
      IBSubDevice tempRegistrator = _core.DeviceManager.GetSubDeviceBySdn(sdn);

      if (tempRegistrator == null || tempRegistrator.IsActive == false)
      {
        return false;
      }

      if (tempRegistrator.Childs is IBUnknownList list)
      {
        for (Int32 index = 0; index < list.Count; index++)
        {
          if ((list[index] as IBSubDevice).IsLicensing == true)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Проверка статуса лицензии и сервера
    /// </summary>
    public Boolean CheckDeviceLicense(Int32 sdn)
    {
      IBSubDevice tempCam = _core.DeviceManager.GetSubDeviceBySdn(sdn);

      if (tempCam == null)
      {
        return false;
      }

      // Both the server connection flag and the licensing flag must be true.
      return (tempCam as IBSubDeviceExtendedState).IsServerConnected && tempCam.IsLicensing;
    }

    /// <summary>
    /// Проверка наличия лицензии на аналитику
    /// </summary>
    public Boolean CheckAnalyticLicense(IBSubDevice device)
    {
      // Returns false for a null device or one with no internal children. Otherwise the first
      // internal child's licensing flag decides the result.
      if (device == null || ((ESProm.Bastion.IKDv2.Devices.IBSubDevice2)device).InternalChildrenList?.Count < 1)
      {
        return false;
      }

      return (((ESProm.Bastion.IKDv2.Devices.IBSubDevice2)device).InternalChildrenList[0] as IBSubDevice)?.IsLicensing == true;
    }

    public UInt32 GetLicenseIdByListId(UInt32 listId)
    {
      lock (_licensePairList)
      {
        // A list id not registered by the last Relicense yields 0.
        return _licensePairList?.FirstOrDefault(x => x.ListId == listId)?.LicenseId ?? 0;
      }
    }

    /// <summary>
    /// Пара списка и лицензии
    /// </summary>
    private class LicensePair
    {
      internal UInt32 ListId { get; private set; }
      internal UInt32 LicenseId { get; private set; }
      internal List<DeviceModel> Devices { get; private set; }

      internal LicensePair(uint listId, List<DeviceModel> devices, uint licenseId)
      {
        ListId = listId;
        Devices = devices;
        LicenseId = licenseId;
      }

      /// <summary>
      /// Zeroes ListId and drops the device list; LicenseId is left unchanged.
      /// </summary>
      internal void Dispose()
      {
        if (Devices != null)
        {
          Devices.Clear();
          Devices = null;
        }
        ListId = 0;
      }
    }

    #region private fields

    private IBCore2 _core = null;

    /// <summary>
    /// The field is readonly because it also serves as the lock object for every access.
    /// </summary>
    private readonly List<LicensePair> _licensePairList = new List<LicensePair>();

    #endregion
  }
}
