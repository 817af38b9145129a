using System;
using System.Threading.Tasks;
using System.Windows;
using IntellectGuiHost.Transport;

namespace IntellectGuiHost
{
    /// <summary>
    /// Has no window of its own: the pipe host runs on a worker thread and opens the settings and
    /// PTZ windows on this dispatcher; once the host stops (the driver's last connection closed),
    /// the application shuts down.
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Set when shutdown begins, so open windows close without asking.
        /// </summary>
        public static bool ShutdownStart { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The host is made on the thread that runs it, which its synchronization context
            // takes as its own.
            Task.Run(() =>
            {
                new Host().Run();

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Logger.WriteEntry("Нет подключений к драйверу, завершение работы");
                    ShutdownStart = true;
                    Shutdown();
                }));
            });
        }
    }
}
