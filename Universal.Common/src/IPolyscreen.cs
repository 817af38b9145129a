/*
 * Manages video cells across monitors, each identified by camera index and registrator IP. It
 * places windows in cells, takes and cleans cells, and computes and stores cell geometry. It also
 * saves and loads window parameters, applies polyscreen settings and reports auto-arrange and
 * monitor number.
 */
using System.Windows.Forms;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common.Polyscreen;

namespace Universal.Common
{
    public interface IPolyscreen
    {
        void CleanCell(int cameraIndex, string registratorIp);

        void AddWindow(IVideoWindow window);

        bool AutoArrangeEnabled { get; }

        byte MonitorNumber { get; }

        void SetWindowParam(int cameraIndex, string registratorIp, double width, double height, double top, double left);

        IVideoWindow GetRestoreWindow(int cameraIndex, string registratorIp);

        /// <summary>
        /// Takes the current camera's identifiers and the new camera's identifiers and returns
        /// whether the cell was taken.
        /// </summary>
        bool TryTakeCell(int curCameraIndex, string curRegistratorIp, int newCameraIndex, string newRegistratorIp);

        bool RemoveRestoreWindow(int cameraIndex, string registratorIp);

        void LoadWindowParams();

        void SetPolyscreen(PolyscreenSettings settings);

        void SetMaxCellsVisible();

        void SaveWindowParams();

        bool ContainsCam(int cameraIndex, string registratorIp);

        Screen GetCurrentScreen(int monitor);

        /// <summary>
        /// Placement comes back through out videoParams, so it is meaningful only when the method
        /// returns true.
        /// </summary>
        bool GetRect(int camIndex, string registratorIp, bool autoClose, out VideoWindowParams videoParams, string camName, DriverType driverType);

        RectInfo GetRectInfo(string ip, int cameraIndex, bool substream);
    }
}
