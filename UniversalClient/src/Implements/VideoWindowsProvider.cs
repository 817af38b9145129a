/*
 * Builds live and archive video windows and keeps a pool of spare windows. Callers return windows
 * with AddWindow and take them back with GetFreeVideoWindow, and each pool access locks the list
 * itself. Windows created here are not added to the pool.
 */
using Universal.Common;
using System.Collections.Generic;
using System.Linq;
using Universal.BaseTypes.Common;

namespace UniversalClient.Implements
{
    public class VideoWindowsProvider : IVideoWindowsProvider
    {
        private readonly List<IVideoWindow> _windows = new List<IVideoWindow>();
        
        /// <summary>
        /// Takes the oldest pooled window out, or returns null when the pool is empty.
        /// </summary>
        public IVideoWindow GetFreeVideoWindow()
        {
            IVideoWindow win = null;
            lock (_windows)
            {
                if (_windows.Count != 0)
                {
                    win = _windows.First();
                    _windows.Remove(win);
                }
            }
            return win;
        }

        public IVideoWindow CreateVideoWindow(IClientContext context, string registratorIp, int cameraIndex, 
            int liveChannel, string login, string password, VideoWindowParams parameters)
        {
            // Width and Height must be set, because reading Value of an empty nullable throws;
            // both values are also cast to uint for the window.
            var wnd = new VideoWindow(registratorIp, context, cameraIndex, liveChannel, parameters.TimeLimit,
                login, password, parameters.AspectRatio, (uint)parameters.Width.Value, (uint)parameters.Height.Value,
                parameters.DriverType)
            {
                IsArhive = parameters.IsArhive,
                Width = parameters.Width.Value,
                Height = parameters.Height.Value
            };
            // The position is applied and marked fixed only when both Top and Left are given.
            if((parameters.Top.HasValue) && (parameters.Left.HasValue))
            {
                wnd.Top = parameters.Top.Value;
                wnd.Left = parameters.Left.Value;
                wnd.IsFixStartPosition = true;
            }
            else
            {
                wnd.IsFixStartPosition = false;
            }
            wnd.MinHeight = 60.0d;
            wnd.MinWidth = 84.0d;
            wnd.Title = registratorIp + "\\" + parameters.CameraName;
            wnd.Topmost = parameters.OnTop;
            wnd.SetAspectRatio(parameters.AspectRatio);
            wnd.SetScreenNumber(parameters.ScreenNumberMaximized);
            return wnd;
        }

        public IVideoWindow CreateArchiveWindow(IClientContext context, string registratorIp, int cameraIndex,
            string login, string password, VideoWindowParams parameters, StreamInfo streamInfo)
        {
            var wnd = new VideoWindow(registratorIp, context, cameraIndex,
                parameters.Time, login, password, parameters.AspectRatio, parameters.DriverType, streamInfo);
            // Archive windows take all their sizing from SetWindowParams, not from the settings
            // applied above for live windows.
            wnd.SetWindowParams(parameters, true);
            return wnd;
        }

        public void AddWindow(IVideoWindow videoWindow)
        {
            lock (_windows)
            {
                _windows.Add(videoWindow);
            }
        }
    }
}
