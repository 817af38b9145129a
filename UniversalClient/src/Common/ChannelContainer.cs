using System;
using System.Windows.Threading;
using Universal.Common;

namespace UniversalClient.Common
{
    /// <summary>
    /// Raises OneSecondEvent once a second on the UI thread that first uses it (the windows close
    /// themselves from it).
    /// </summary>
    public class ChannelContainer
    {
        private static ChannelContainer _instance;
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public static ChannelContainer Instance => _instance ?? (_instance = new ChannelContainer());

        private ChannelContainer()
        {
            _timer.Tick += (s, e) => OneSecondEvent?.Invoke();
            _timer.Start();
        }

        public event NoParameterDelegate OneSecondEvent;
    }
}
