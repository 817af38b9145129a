/*
 * Handles process start-up and shutdown for the WPF client and holds its process-wide settings.
 * OnStartup reads the command-line flag, builds the Autofac container, initialises the resolved
 * client context, and starts a memory watchdog. It then reads transport and surface settings from
 * the app config and hooks the global exception handlers. The memory watchdog, the single-instance
 * mutex and ExitDriver share static state. ExitDriver is the single shutdown path and is guarded
 * so its work runs once.
 */
using System;
using System.Management;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Configuration;
using GalvoRia.Realtime.RealtimeClient;
using GalvoRia.Realtime.RealtimeClient.Enums;
using Universal.Common;
using Universal.Common.Base;
using UniversalClient.Common;
using UniversalClient.Implements;
using Autofac;
using System.Windows.Threading;
using System.Runtime.Remoting;
using System.Timers;
using Universal.BaseTypes.Enums;

namespace UniversalClient
{
    public partial class App
    {
        internal static string DownloadPath = @"D:\ARCHIVE_DOWNLOAD";
        public static bool ForceExit { get; set; } = false;
        private static ReceiveVideoType _videoType = ReceiveVideoType.Utp;
        public static readonly int MAX_CHANNELS = 128;
        public static readonly int MAX_MEMORY_SIZE = 3000;

        /// <summary>
        /// The Global\ prefix puts the mutex in the machine-wide namespace, so instances in
        /// different sessions see the same object.
        /// </summary>
        internal static string HostMutexName = @"Global\{8621C57C-0D7F-45A8-AFFA-EEB64479BE48}";

        internal static string ClientMutexName = @"Global\{74F1EDA5-242D-42F2-845A-30EAD8D05E4D}";
        internal static readonly string DriverHostTag = "-DriverHost";
        /// <summary>
        /// Set only by OnStartup; IsClientAlreadyRun uses it to choose which mutex name to open.
        /// </summary>
        private static bool _isStartFromDriverHost = false;
        private static Mutex _mutex = null;

        public static IContainer Container { get; private set; }
        internal static IClientContext ClientContext { get; private set; } = null;

        /// <summary>
        /// Ticks every 3 seconds; timer_collect stops it on its first tick, so each Start gives one
        /// forced collection.
        /// </summary>
        public static System.Timers.Timer GCCollectTimer = new System.Timers.Timer(3 * 1000);
        /// <summary>
        /// Memory is checked once per minute; the handler stops and restarts it around each check.
        /// </summary>
        public static System.Timers.Timer checkMemory = new System.Timers.Timer(60000);

        protected override void OnStartup(StartupEventArgs e)
        {
            // The inner call sets the system default mode and returns the previous one, which is
            // then ORed with flags that suppress Windows error dialogs.
            NativeMethods.SetErrorMode(NativeMethods.SetErrorMode(ErrorModes.SYSTEM_DEFAULT) | ErrorModes.SEM_NOGPFAULTERRORBOX | ErrorModes.SEM_FAILCRITICALERRORS | ErrorModes.SEM_NOOPENFILEERRORBOX);

            // An exact, case-sensitive match of any argument marks a start from the driver host.
            foreach (string arg in e.Args)
            {
                if (arg.Equals(DriverHostTag))
                {
                    _isStartFromDriverHost = true;
                    break;
                }
            }

            try
            {
                // The client context must be resolved and initialised before the memory timer
                // starts, because checkMemory_Elapsed calls into it.
                Container = new Builder().BuildIocContainer();
                ClientContext = Container.Resolve<IClientContext>();
                ClientContext.Init(_isStartFromDriverHost);


                GCCollectTimer.Elapsed += new ElapsedEventHandler(timer_collect);
                checkMemory.Elapsed += new ElapsedEventHandler(checkMemory_Elapsed);
                checkMemory.Start();

                string driverVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
                Logger.WriteEntry($"Запущена версия {driverVersion} драйвера UniversalClient", 1);

                base.OnStartup(e);

                // Returning here skips the transport setting, the unhandled-exception hooks,
                // remoting setup and graphics init, so those stay at their defaults.
                if (!IsConfigFileExist())
                {
                    Logger.WriteEntry("Отсутствует файл конфигурации UniversalClient.exe.config", Level.Critical);
                    return;
                }

                SetReceiveVideoType();

                Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                // Remoting channels and types are read from the same config file whose presence
                // was just checked.
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
                if (!avc_dec.InitGraphics())
                {
                    Logger.WriteEntry("Ошибка инициализации рендера!", Level.Critical);
                }
            }
            catch (DllNotFoundException exception)
            {
                Logger.WriteEntry(exception.Message + exception.StackTrace + exception.InnerException, Level.Critical);
                // A throwaway TopMost form is passed as owner so the error box appears above other
                // windows.
                System.Windows.Forms.MessageBox.Show(new System.Windows.Forms.Form() { TopMost = true }, "Ошибка инициализации рендера!" +
                    $"Убедитесь, что все актуальные обновления и компоненты системы установлены.\n{exception.Message}", "UniversalClient", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            catch (Exception m_e)
            {
                Logger.WriteEntry(m_e.Message + m_e.InnerException + m_e.StackTrace, Level.Critical);
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.WriteEntry("Ошибка драйвера\r\n" + e.ExceptionObject.ToString(), Level.Critical);
        }


        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.WriteEntry($"Ошибка драйвера\r\n{e.Exception.Message}\r\n{e.Exception.StackTrace}\r\n{e.Exception.InnerException}", Level.Critical);
        }

        private bool IsConfigFileExist()
        {
            if (!File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\UniversalClient.exe.config"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when this process holds the named mutex and true when another process
        /// holds it or setup fails.
        /// </summary>
        internal static bool IsClientAlreadyRun()
        {
            try
            {
                if (_mutex == null)
                {
                    // Granting full control to the World SID lets processes running under other
                    // accounts open the same global mutex.
                    var mutexAccessRule = new MutexAccessRule(
                        new SecurityIdentifier(
                        WellKnownSidType.WorldSid, null),
                        MutexRights.FullControl,
                        AccessControlType.Allow);
                    var mutexSecurity = new MutexSecurity();
                    bool mutexCreated = false;
                    mutexSecurity.AddAccessRule(mutexAccessRule);

                    // Created once and kept in a static field so the ownership survives for the
                    // life of the process; the name depends on _isStartFromDriverHost.
                    _mutex = new Mutex(false, _isStartFromDriverHost ? HostMutexName : ClientMutexName, out mutexCreated, mutexSecurity);
                }

                // A 100 ms wait: if it acquires the mutex no other instance owns it, so the method
                // returns false.
                return !_mutex.WaitOne(100, false);
            }
            catch (Exception m_e)
            {
                Logger.WriteEntry(m_e.Message + m_e.StackTrace + m_e.InnerException, Level.Critical);
            }

            // Any failure is treated as if another instance were running.
            return true;
        }

        private static string GetCommandLine(Process process)
        {
            using (var searcher = new ManagementObjectSearcher($"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {process.Id}"))
            using (var objects = searcher.Get())
            {
                var result = objects.Cast<ManagementBaseObject>().SingleOrDefault();

                var commandLine = result?["CommandLine"]?.ToString();

                if (commandLine == null)
                {
                    return null;
                }

                // Strips the executable path and the following separator from the command line,
                // leaving only the arguments.
                var lenth = process.MainModule.FileName.Length;

                return commandLine.Substring(lenth + 1);
            }
        }

        internal static void ExitDriver()
        {
            try
            {
                // Repeated calls return here before Current.Shutdown, so only the first call does
                // the shutdown work.
                if (ForceExit)
                {
                    return;
                }

                ForceExit = true;

                CtrlClient.ExitService();

                Container.Dispose();
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, Level.Critical);
            }

            // Reached even when the service exit or container disposal throws, so the application
            // still shuts down.
            Current.Shutdown();
        }

        private void SetReceiveVideoType()
        {
            // A missing or non-numeric TransportProtocol setting falls back to Utp.
            if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["TransportProtocol"]) ||
                !int.TryParse(ConfigurationManager.AppSettings["TransportProtocol"], out int transportProtocol))
            {
                _videoType = ReceiveVideoType.Utp;
                return;
            }

            // For example, "0" gives Io, "1" gives Tcp, and "2" or any other number such as "7"
            // gives Utp.
            switch (transportProtocol)
            {
                case 0:
                    _videoType = ReceiveVideoType.Io;
                    break;
                case 1:
                    _videoType = ReceiveVideoType.Tcp;
                    break;
                case 2:
                    _videoType = ReceiveVideoType.Utp;
                    break;
                default:
                    _videoType = ReceiveVideoType.Utp;
                    break;
            }
        }

        public void timer_collect(object sender, EventArgs e)
        {
            GCCollectTimer.Stop();
            GC.Collect(2, GCCollectionMode.Forced);
        }

        public void checkMemory_Elapsed(object sender, EventArgs e)
        {
            // Stopping first keeps a slow check, which can sleep for 30 seconds, from overlapping
            // the next tick.
            checkMemory.Stop();
            if (!ClientContext.CheckMemoryEnough())
            {
                // After a forced full collection and a 30-second wait the check is repeated, so
                // one low reading alone does not close the client.
                GC.Collect(2, GCCollectionMode.Forced);
                System.Threading.Thread.Sleep(30000);
                if (!ClientContext.CheckMemoryEnough())
                {
                    // Marshals ExitDriver to the UI thread because Current.Shutdown must run on
                    // the dispatcher thread, not on the timer thread.
                    this.Dispatcher.Invoke(() => { ExitDriver(); });
                }
            }
            // The timer is restarted after every check, including one that triggered ExitDriver.
            checkMemory.Start();
        }

        public static void Show(Window owner, string message, MessageBoxImage mbImage)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            MessageBox.Show(message, "Ошибка", MessageBoxButton.OK, mbImage);
        }

        /// <summary>
        /// Returns the transport chosen by SetReceiveVideoType for every driver type.
        /// </summary>
        internal static ReceiveVideoType GetVideoType(DriverType driverType)
        {
            return _videoType;
        }

        public static int GetVideoSurfaseFormat()
        {
            int format = VideoSurfaceFormat.Yv12;

            try
            {
                // A missing or non-numeric setting, or a value above Nv12, gives Yv12; any other
                // parsed value gives Nv12.
                if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["VideoSurfaceFormat"]) ||
                !int.TryParse(ConfigurationManager.AppSettings["VideoSurfaceFormat"], out format) || format > VideoSurfaceFormat.Nv12)
                {
                    format = VideoSurfaceFormat.Yv12;
                }
                else
                {
                    format = VideoSurfaceFormat.Nv12;
                }
            }
            catch (Exception m_e)
            {
                // A failure is logged, and the value in format at that point is returned.
                Logger.WriteEntry(m_e.Message + m_e.StackTrace + m_e.InnerException, Level.Critical);
            }

            return format;
        }
    }
}
