using System;
using System.Collections.Generic;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;

namespace Universal.Common
{
    /// <summary>
    /// Owns all driver entities and looks up cameras and recorders across them.
    /// </summary>
    public interface IDriversProvider: IDisposable
    {
        IEnumerable<IDriverEntity> DriverEntities { get; }

        void Init(IClientContext context);

        /// <summary>
        /// Get driver entity for selected driver type
        /// </summary>
        /// <param name="driverType"></param>
        /// <returns></returns>
        IDriverEntity GetDriverEntity(DriverType driverType);

        /// <summary>
        /// Get created camera chanell by id
        /// </summary>
        /// <param name="registratorIp"></param>
        /// <param name="cameraId"></param>
        /// <param name="driverType"></param>
        /// <returns></returns>
        ICamera GetCameraById(string registratorIp, string cameraId, DriverType driverType);

        /// <summary>
        /// Get created camera chanell by index
        /// </summary>
        /// <param name="registratorIp"></param>
        /// <param name="cameraIndex"></param>
        /// <param name="driverType"></param>
        /// <returns></returns>
        ICamera GetCameraByIndex(string registratorIp, int cameraIndex, DriverType driverType);

        /// <summary>
        /// Get connected registrator
        /// </summary>
        /// <param name="registratorIp"></param>
        /// <param name="driverType"></param>
        /// <returns></returns>
        IRegistrator GetRegistrator(string registratorIp, DriverType driverType);

        /// <summary>
        /// Create new camera chanell
        /// </summary>
        /// <param name="info"></param>
        /// <param name="driverType"></param>
        ICamera AddNewCamera(DeviceInfo info, DriverType driverType);

        /// <summary>
        /// Create connection to registrator
        /// </summary>
        /// <param name="info"></param>
        /// <param name="registrator"></param>
        /// <returns></returns>
        bool ConnectRegistrator(DvrConnectInfo info, out IRegistrator registrator);
    }
}
