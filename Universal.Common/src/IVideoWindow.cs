/*
 * Contract of a video window for one camera, identified by camera index and registrator IP. It
 * shows, hides, activates, forces to the foreground and closes, with or without remembering its
 * placement. It carries a render control, alarm state and period, aspect ratio and topmost flags,
 * and restarts live or archive playback. Delegate types for parameterless callbacks, archive
 * position changes and pause requests sit beside it.
 */
using System;
using System.Windows;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;

namespace Universal.Common
{
    public interface IVideoWindow
    {
        bool AspectRatio { get; }

        /// <summary>
        /// Undderlay window if it is overlaped by other application and play alarm
        /// </summary>
        void ShowActive();

        IRenderControl Render { get; }

        DateTime StartDateTime { get; set; }

        int CameraIndex { get; set; }

        string RegistratorIP { get; set; }

        bool ChildDisposed { get; }

        bool IsAlarm { get; }

        Visibility Visibility { get; set; }

        bool Topmost { set; get; }

        int ScreenNumber { get; }

        void SetAlarmPeriod(TimeSpan? parametersTimeLimit);

        void SetWindowParams(VideoWindowParams parameters, bool isArchive);

        void UpdateWorkPeriod(int? period);

        void SetVisibleChildsWindows(bool isVisible);

        bool ForceForeground();


        void Show();

        void Activate();

        void Close(bool rememberWindow);

        void DisposeChilds();

        void Close();

        void Hide();

        void SetAspectRatio(bool ratio);

        void SetArchiveDateTime(DateTime dateTime);

        /// <summary>
        /// time is nullable, so a restart can be requested without a position.
        /// </summary>
        void RestartArchive(string registratorIp, DateTime? time, ICamera camera, VideoWindowParams param, BaseTypes.Common.StreamInfo streamInfo);

        VideoWindowParams GetWindowParams();

        void SendCloseCommand(WindowType type, bool rememberWindows, string cameraId = null);

        void SetSignalLostMessage(bool isSignalLost);

        void RestartLiveVideo();

        void SetSizeParams(IVideoWindow videoWindow);

        void StopVideo();
    }

    public delegate void NoParameterDelegate();
    public delegate void OnArchiveChangePositionDelegate(DateTime newDateTimePosition);

    public delegate void OnNeedPauseDelegate(DateTime newDateTimePosition, bool fromTimer);

}
