/*
 * Keeps the loaded drivers in a dictionary keyed by driver type and finds cameras and registrators
 * through them. Server-type drivers hold registrators by IP, and each registrator holds its own
 * cameras. Camera-type drivers hold cameras directly, under a key made of the IP plus an index or
 * an id. ConnectRegistrator reuses or creates a registrator, connects it and records it under its
 * IP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvoRia.Archive.ReaderClient;
using GalvoRia.BaseClient;
using GalvoRia.Realtime.RealtimeClient;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common;

namespace UniversalClient.Implements
{
    public class DriversProvider : IDriversProvider
    {
        #region Fields

        #region Private

        private readonly Dictionary<DriverType, IDriverEntity> _driverEntities;

        #endregion

        #endregion

        public DriversProvider(IEnumerable<IDriverEntity> driverEntities)
        {
            // ToDictionary throws when two entities share the same Driver; a null list leaves the
            // dictionary null.
            _driverEntities = driverEntities?.ToDictionary(x => x.Driver);
        }

        public static string GetCamKey(string ip, int index)
        {
            return ip + "_" + index;
        }

        public static string GetCamKey(string ip, string id)
        {
            return ip + "_" + id;
        }

        public void Init(IClientContext context)
        {
            // Each driver's Init is tried on its own, so a driver that throws is skipped silently
            // and the others still start.
            foreach (var driverEntity in DriverEntities)
            {
                try
                {
                    driverEntity.Init(context);
                }
                catch (Exception){}
            }
        }

        /// <summary>
        /// Поиск соответствующего драйверу элемента .
        /// </summary>
        /// <param name="driverType">Тип драйвера (по названию).</param>
        /// <returns></returns>
        public IDriverEntity GetDriverEntity(DriverType driverType)
        {
            // null for a driver type that was not loaded; the callers test for it.
            return _driverEntities.TryGetValue(driverType, out var driverEntity) ? driverEntity : null;
        }

        public IEnumerable<IDriverEntity> DriverEntities => _driverEntities.Values;

        public ICamera GetCameraById(string registratorIp, string cameraId, DriverType driverType)
        {
            if (!_driverEntities.TryGetValue(driverType, out var driverEntity))
                return null;

            // Server-type drivers go through the registrator found by IP and give null when there
            // is none; other drivers are treated as camera-type and searched by the composite key.
            return driverEntity is IDriverEntityServerType serverType
                ? serverType.Registrators.GetEntity(registratorIp)?.GetCameraById(cameraId)
                : (driverEntity as IDriverEntityCamType).Camers.GetEntity(GetCamKey(registratorIp, cameraId));
        }

        public ICamera GetCameraByIndex(string registratorIp, int cameraIndex, DriverType driverType)
        {
            if (!_driverEntities.TryGetValue(driverType, out var driverEntity))
                return null;
            return driverEntity is IDriverEntityServerType serverType
                ? serverType.Registrators.GetEntity(registratorIp)?.GetCameraByIndex(cameraIndex)
                : (driverEntity as IDriverEntityCamType).Camers.GetEntity(GetCamKey(registratorIp, cameraIndex));
        }

        public ICamera AddNewCamera(DeviceInfo info, DriverType driverType)
        {
            // Indexing throws KeyNotFoundException for a driver type that was not loaded; a loaded
            // driver that is not camera-type gets InvalidOperationException.
            if (!(_driverEntities[driverType] is IDriverEntityCamType container))
                throw new InvalidOperationException($"Неверное использование метода. Драйвер {driverType} " +
                                                    "не поддерживает добавление камер напрямую");

            var camera = container.CreateCamera(info);
            if (camera == null)
                return null;
            // Devices implementing IExtendDevice are keyed by id and others by index, which
            // decides whether GetCameraById or GetCameraByIndex can find them later.
            var key = camera is IExtendDevice
                ? GetCamKey(info.Ip, info.Id)
                : GetCamKey(info.Ip, info.Index);
            container.Camers.AddEntity(key, camera);
            return camera;
        }

        public bool ConnectRegistrator(DvrConnectInfo info, out IRegistrator registrator)
        {
            // An existing registrator at this IP is reused; GetRegistrator throws if it belongs to
            // another driver.
            registrator = GetRegistrator(info.Ip, info.DriverType);
            var driverEntity = _driverEntities[info.DriverType] as IDriverEntityServerType;
            if (registrator == null)
            {
                registrator = driverEntity.CreateRegistrator(info);
            }
            // Connect's result is returned unchanged, and the registrator is stored below even
            // when the connection fails.
            var isConnected = registrator.Connect();
            // A GalvoRia-B server, whose archive the archive window's forms read with GalvoRia's
            // reader (DriverType.SMOTRETCH, reg), is also watched by that library's services, which
            // fill what they read (CtrlClient.Connected, ReaderChannel, GetFilled); App.ExitDriver
            // stops them (CtrlClient.ExitService).
            if (info.DriverType == DriverType.GalvoRiaB)
            {
                GalvoRiaNetInterface.LookForServer(info.Ip, info.Login, info.Password);
                LookForReader.LookFor(ClientService.ipAddressToInt32(info.Ip), info.Login);
            }
            // A reused registrator is already in the collection, so each IP is added only once.
            if (!driverEntity.Registrators.ContainsKey(info.Ip))
            {
                driverEntity.Registrators.AddEntity(info.Ip, registrator);
            }
            return isConnected;
        }

        /// <summary>
        /// Получение регистратора по его IP.
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="driverType"></param>
        /// <returns></returns>
        public IRegistrator GetRegistrator(string ip, DriverType driverType)
        {
            // Null means this driver has no registrator at this IP.
            if(!(GetDriverEntity(driverType) as IDriverEntityServerType).Registrators.TryGetEntity(ip, out var registrator))
                return null;
            if (registrator.Driver != driverType)
                throw new InvalidOperationException($"Использование регистратора {ip} драйвером {driverType} недопустимо. " +
                                                    $"Регистратор используется драйвером {registrator.Driver}");
            return registrator;
        }

        public void Dispose()
        {
           
        }
    }
}
