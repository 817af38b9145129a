/*
 * Supplies video windows: returns a free one, creates live or archive windows for a registrator
 * camera with credentials and placement, and registers an existing window.
 */
using Universal.BaseTypes.Common;
using GalvoRia.Archive.ReaderClient;

namespace Universal.Common
{
    public interface IVideoWindowsProvider
    {
        IVideoWindow GetFreeVideoWindow();
        IVideoWindow CreateVideoWindow(IClientContext context, string registratorIp, int cameraIndex, int liveChannelChannelIndex, string login,
            string password, VideoWindowParams parameters);

        /// <summary>
        /// Unlike CreateVideoWindow, this takes stream info instead of a live channel index.
        /// </summary>
        IVideoWindow CreateArchiveWindow(IClientContext context, string registratorIp, int cameraIndex, string login,
            string password, VideoWindowParams parameters, BaseTypes.Common.StreamInfo streamInfo);

        void AddWindow(IVideoWindow videoWindow);
    }
}
