/*
 * Contract for a camera channel that opens live and archive views from window parameters and
 * stream info. It closes, hides, shows and raises its windows and tracks alarm state and work
 * period. It exposes the registrator address, login, password, driver type and live channel
 * screen.
 */
using System;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common.ChannelScreens;

namespace Universal.Common
{
    public interface ICamera
    {
        string Name { get; set; }
        int CameraIndex { get; } //Channel of client regestrator

        void OpenLive(VideoWindowParams parameters, StreamInfo streamInfo);

        void OpenArchive(VideoWindowParams parameters, StreamInfo streamInfo);

        void ForceOnTop();

        void CloseLive(bool rememberWindow);

        void CloseArchiveAll(bool rememberWindow);

        /// <summary>
        /// Unlike CloseArchiveAll, this takes the specific archive window to close along with a
        /// flag for closing it.
        /// </summary>
        void CloseArchive(bool closeWindow, IVideoWindow archiveWindow);

        string RegistratorIP { get; }

        string Login { get; }

        string Password { get; }

        DriverType DriverType { get; }

        void HideWindow(WindowType type);

        void ShowWindow(WindowType type);

        void Dispose();

        void SetState(CameraStateEvent newState, DateTime serverTime);

        void DisposeLiveWindow();

        bool Alarmed { get; set; }

        BaseChannelScreen LiveChannel { get; }

        void QueryLiveStreamRestart();

        void UpdateWorkPeriod(int? timeLimit);

        void SetAspectRatio(bool ratio);
        void SetTopMost(bool topMost);
        int GetChannel();
    }
}
