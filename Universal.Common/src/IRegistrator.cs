using System;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;

namespace Universal.Common
{
    /// <summary>
    /// Connected recorder with its clock, credentials and cameras.
    /// </summary>
    public interface IRegistrator
    {
        /// <summary>
        /// Recorder time; DateTimeStamp holds a second time value.
        /// </summary>
        DateTime DateTime { get; set; }
        DateTime DateTimeStamp { get; set; }
        string IPAddress { get; set; }
        string Login { get; set; }
        string Password { get; set; }
        DriverType Driver { get; }
        ConnectionState State { get; set; }
        /// <summary>
        /// True when cameras may be found by string id and not only by index.
        /// </summary>
        bool IsSupportStringId { get; }
        bool Connect();

        void Dispose();

        bool IsAvailable();
        void Initialize();

        /// <summary>
        /// Получит информацию о камерах с ДВР
        /// </summary>
        /// <param name="fromServer">Обновить данные</param>
        /// <returns>массив информации о камерах</returns>
        CamInfo[] GetCamerasInfo(bool fromServer);

        /// <summary>
        /// fix aspect ratio or not
        /// </summary>
        /// <param name="ratio">fix aspect</param>
        void SetAspectRatio(bool ratio);

        ///  <summary>
        ///  Set video windows top most
        ///  </summary>
        ///  <param name="top"></param>
        void SetWindowsVideoTopMost(bool top);

        /// <summary>
        /// Set current local datetime to current local PC
        /// </summary>
        bool SetDateTime();

        /// <summary>
        /// Subcribe/Unsubcribe on/off camera events
        /// </summary>
        void SubscribeEvents(int cameraIndex, bool enabled, SubscribeType type);

        /// <summary>
        /// Показать/скрыть все окна просмотра камер подключенного регистратора
        /// </summary>
        /// <param name="visible">Если да - показать, иначе - скрыть</param>
        void ShowCameras(bool visible);

        /// <summary>
        /// закрыть все окна просмотра камер подключенного регистратора
        /// </summary>
        void CloseAllCameras(bool rememberWindows);

        /// <summary>
        /// Looks up a camera by channel index; GetCameraById looks it up by string id.
        /// </summary>
        ICamera GetCameraByIndex(int index);

        ICamera GetCameraById(string id);
    }
}
