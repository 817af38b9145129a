/*
 * Central client context exposing the drivers provider, channel service, polyscreen, messager,
 * windows provider, decoder adapter, logger and UI dispatcher. It also offers initialisation with
 * driver-host mode, RTP profile creation, memory checks, message boxes, choice of video type per
 * driver, and notify-icon text.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using GalvoRia.Realtime.RealtimeClient.Enums;

namespace Universal.Common
{
    public interface IClientContext : IDisposable
    {
        IDriversProvider DriversProvider { get; }

        void Init(bool isDriverHost);

        bool IsDriverHost { get; }

        bool ProfileCreated { get; }

        void CreateRtpProfile(string login, string password);

        IChannelService ChannelService { get; }

        IPolyscreen Polyscreen { get; }

        IUCmessager Messager { get; }

        bool IsEnoughMemory { get; }

        Dispatcher Dispatcher { get; }

        bool CheckMemoryEnough();

        IVideoWindowsProvider WindowsProvider { get; }

        IDecoderAdapter DecoderAdapter { get; }

        ILogger Logger { get; }

        MessageBoxResult MesageBoxShow(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image, bool useDispatcher);

        ReceiveVideoType GetVideoType(DriverType driverType);

        void SetNotifyIconText(string message);
    }
}
