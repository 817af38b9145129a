/*
 * Holds the client's shared services, given once to the constructor, and hands them to drivers as
 * one object. Init must run after construction. It records the host mode and starts the messager's
 * transports for the loaded drivers. It then lets each driver initialise against this context and
 * creates an RTP profile when some driver asks for one. The class also checks process memory
 * against a configured limit and shows message boxes, on the UI thread when asked.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Universal.BaseTypes.Enums;
using Universal.Common;
using GalvoRia.BaseClient;
using GalvoRia.Realtime.RealtimeClient;
using GalvoRia.Realtime.RealtimeClient.Enums;

namespace UniversalClient.Implements
{
    public class ClientContext : IClientContext
    {
        #region Fields

        #region Private

		/// <summary>
		/// Limit in megabytes; every CheckMemoryEnough call rewrites it.
		/// </summary>
		private int _memoryLimit = 200;

        #endregion

        #endregion

        public ClientContext(IDriversProvider driversProvider, IChannelService channelService,
                             IPolyscreen polyscreen, IUCmessager messager,
                             IVideoWindowsProvider windowsProvider,
                             IDecoderAdapter decoderAdapter, ILogger logger,
                             Dispatcher dispatcher)
        {
            DriversProvider = driversProvider;
            ChannelService = channelService;
            Polyscreen = polyscreen;
            Messager = messager;
            WindowsProvider = windowsProvider;
            DecoderAdapter = decoderAdapter;
            Logger = logger;
            Dispatcher = dispatcher;
        }

        public void Init(bool isDriverHost)
        {
            IsDriverHost = isDriverHost;

            // The messager starts first, so its transports exist before the drivers' Init runs
            // with this context.
            Messager.Init(isDriverHost, DriversProvider.DriverEntities);

            DriversProvider.Init(this);
            if (DriversProvider.DriverEntities.FirstOrDefault(x => x.NeedRtpProfile) != null)
            {
                CreateRtpProfile("Admin", "Default");
            }
        }

        public IDriversProvider DriversProvider { get; }
        public bool IsDriverHost { get; private set; }
        public bool ProfileCreated { get; private set; }
        public void CreateRtpProfile(string login, string password)
        {
			GalvoRia.Rtp.RtpClient.create_profile(login, password);
            ProfileCreated = true;
        }

        public IChannelService ChannelService { get; }
        public IPolyscreen Polyscreen { get; }
        public IUCmessager Messager { get; }
        public Dispatcher Dispatcher { get; }

        /// <summary>
        /// Reads MemoryLimit from app settings and clamps it between 200 and App.MAX_MEMORY_SIZE.
        /// It compares the process's paged memory, in megabytes, against that limit and also keeps
        /// the answer in IsEnoughMemory.
        /// </summary>
        public bool CheckMemoryEnough()
        {
			// A missing value, or one that fails to parse, falls back to 200; for "abc", TryParse
			// writes 0, and 200 then replaces it.
			if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["MemoryLimit"])
				|| !int.TryParse(ConfigurationManager.AppSettings["MemoryLimit"], out _memoryLimit))
			{
				_memoryLimit = 200;
			}
			else
			{
				if (_memoryLimit < 200)
				{
                    _memoryLimit = 200;
                }
				if(_memoryLimit > App.MAX_MEMORY_SIZE)
				{
                    _memoryLimit = App.MAX_MEMORY_SIZE;
                }
			}
			try
			{
				// Dividing the bytes twice by 1024 gives whole megabytes: 314572800 bytes is 300,
				// which is not below a limit of 200, so the result is false.
				if (Process.GetCurrentProcess().PagedMemorySize64 / 1024 / 1024 < _memoryLimit)
					return IsEnoughMemory = true;
			}
			catch (Exception ex)
			{
				// Any failure while reading the process counters is logged and reported as not
				// enough memory.
				Logger.WriteEntry(String.Concat(ex.Message, "\r\n", ex.StackTrace, "\r\n", ex.InnerException));
			}
			return IsEnoughMemory = false;
        }

        public bool IsEnoughMemory { get; private set; }
        public IVideoWindowsProvider WindowsProvider { get; }

        public IDecoderAdapter DecoderAdapter { get; }

        public ILogger Logger { get; }

        /// <summary>
        /// With useDispatcher the box is shown through Invoke on the application's dispatcher,
        /// which blocks until the box closes, and the closure copies the user's choice into res.
        /// </summary>
        public MessageBoxResult MesageBoxShow(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image, bool useDispatcher)
        {
            MessageBoxResult res = MessageBoxResult.None;
            if (useDispatcher)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => res = MessageBox.Show(owner, text, caption, button, image)));
                return res;
            }
            else
            {
                res = MessageBox.Show(owner, text, caption, button, image);
                return res;
            }
        }

        public ReceiveVideoType GetVideoType(DriverType driverType)
        {
            return App.GetVideoType(driverType);
        }

        public void SetNotifyIconText(string message)
        {
            MainWindow.SetNotifyIconText(message);
        }
        
        public void Dispose()
        {
            DriversProvider.Dispose();
            ChannelService.Dispose();
        }
    }
}
