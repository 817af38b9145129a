/*
 * Main window that spends its life hidden, with a Windows Forms tray icon standing in for it. The
 * constructor builds the icon and its one-item exit menu and starts a two-minute idle timer. On
 * each tick the timer looks for the processes listed in the configuration and closes the driver
 * after two checks in a row find none of them. Once the window has loaded it subscribes to server
 * messages. Some commands run on the thread pool and the rest run synchronously on the UI thread.
 * While _run is true, closing the window only hides it to the tray.
 */
#nullable disable

using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Timer = System.Timers.Timer;
using Universal.Common.Base;
using Universal.Common.Messages;
using Universal.Common.Messages.Commands;
using UniversalClient.Implements;
namespace UniversalClient
{
    /// <summary>
    ///     Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// System.Timers.Timer of 120000 ms, so it ticks every two minutes; Elapsed runs on a
        /// thread-pool thread, not the UI thread.
        /// </summary>
        private readonly Timer _timerClose = new Timer(120000);
        /// <summary>
        /// Static so that the static SetNotifyIconText can reach it; it holds the icon created by
        /// the most recently constructed window.
        /// </summary>
        private static NotifyIcon _notifyIcon;
        /// <summary>
        /// Replaced with Minimized in Window_Loaded and Window_Closing to force OnStateChanged onto
        /// its hide branch even when the real WindowState is not Minimized.
        /// </summary>
        private WindowState _storedWindowState = WindowState.Maximized;
        /// <summary>
        /// While true, Window_Closing cancels every close. It is set after loading and cleared only
        /// by the TerminateProgram command.
        /// </summary>
        private bool _run;
        private string[] _processes;
        private bool _proc;
        /// <summary>
        /// Two-step idle flag: the first tick that finds no watched process sets it, and the next
        /// such tick exits; any tick that finds a process clears it.
        /// </summary>
        private bool _isExit;
        /// <summary>
        /// Filled in with string.Format and a host name to form a net.tcp address on port 5555.
        /// </summary>
        internal const string VnnSecurityServiceUriFormat = "net.tcp://{0}:5555/SecurityService";

        /// <summary>
        /// .ctor
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            _notifyIcon = new NotifyIcon();
            _notifyIcon.BalloonTipTitle = "UniversalClient";
            _notifyIcon.BalloonTipText = "Запущен";
            _notifyIcon.Text = "UniversalClient активен";
            _notifyIcon.Icon = Properties.Resources.Universal;
            _notifyIcon.MouseClick += NotifyIconMouseClick;

            // The menu has a single item, so index 0 below always refers to it.
            _notifyIcon.ContextMenu = new ContextMenu();
            _notifyIcon.ContextMenu.MenuItems.Add("Выход");
            _notifyIcon.ContextMenu.MenuItems[0].Click += MainWindow_Click;

            // The first check comes two minutes after construction, not at start.
            _timerClose.Elapsed += timer_close_Tick;
            _timerClose.Start();
        }

        /// <summary>
        /// Обработчик выбора пункта меню "Выход" у иконки в трее
        /// </summary>
        /// <param name="sender">Объект отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void MainWindow_Click(object sender, EventArgs e)
        {
            try
            {
                // Unsubscribing first keeps further clicks on the menu item from starting
                // ExitDriver a second time while shutdown is in progress.
                _notifyIcon.ContextMenu.MenuItems[0].Click -= MainWindow_Click;
                Logger.WriteEntry("Завершение работы драйвера пользователем.");
                App.ExitDriver();
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + ex.StackTrace + ex.InnerException);
            }
        }

        /// <summary>
        /// Обработчик события клика по иконке в трее
        /// </summary>
        /// <param name="sender">Объект отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void NotifyIconMouseClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Обработчик события окончания таймера
        /// </summary>
        /// <param name="sender">Объект отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void timer_close_Tick(object sender, EventArgs e)
        {
            try
            {
                // A driver host and a client watch different process lists, read from the
                // HostProcess or ClientProcess setting.
                var appsetting = App.ClientContext.IsDriverHost ? "HostProcess" : "ClientProcess";
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings[appsetting]))
                {
                    // The names are split on commas exactly as written, with no trimming.
                    // GetProcessesByName expects names without the ".exe" extension.
                    _processes = ConfigurationManager.AppSettings[appsetting].Split(',');
                    _proc = false;
                    foreach (var proc in _processes)
                    {
                        // One running instance of any listed name is enough to count as activity.
                        if (Process.GetProcessesByName(proc).Length != 0)
                        {
                            _proc = true;
                            _isExit = false;
                        }

                        // Returns at the first match, so the idle branch below is reached only
                        // when no listed process is running.
                        if (_proc) return;
                    }

                    if (!_proc)
                    {
                        // For example, with the setting "a,b" and neither running: the first tick
                        // only warns and sets _isExit. If neither is running at the next tick, two
                        // minutes later, the driver exits.
                        if (_isExit)
                        {
                            Logger.WriteEntry("Штатное завершение работы драйвера.");
                            // ExitDriver is marshalled to the UI thread because this handler runs
                            // on a timer thread.
                            Dispatcher.Invoke(() => App.ExitDriver());
                        }

                        _isExit = true;
                        ShowTrayIcon("Обнаружено возможное бездействие драйвера. Если Вы его не используете, нажмите правой кнопкой мыши на значке и выберите пункт \"Выход\"",30000);
                        Logger.WriteEntry("Обнаружено возможное бездействие драйвера.");
                    }
                }
                else
                {
                    // When the setting is empty or missing, monitoring stops for good; the timer
                    // is never restarted in this code.
                    _timerClose.Stop();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException);
            }
        }

        /// <summary>
        /// Обработчик запуска окна
        /// </summary>
        /// <param name="sender">Объект отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Forces the hide branch in the OnStateChanged call below, so the window goes
                // straight to the tray on start.
                _storedWindowState = WindowState.Minimized;
                // When another client instance is already running, this one hides, shows a
                // 20-second balloon and holds the UI thread for four seconds so the balloon can be
                // seen before ExitDriver.
                if (App.IsClientAlreadyRun())
                {
                    Hide();
                    _storedWindowState = WindowState;
                    ShowTrayIcon("Клиент уже запущен!", 20000);
                    System.Threading.Thread.Sleep(4000);
                    Logger.WriteEntry("Завершение работы... Клиент уже запущен!");
                    App.ExitDriver();
                }
                // Runs before _run becomes true, so OnStateChanged's "!_run" test lets the startup
                // balloon appear here.
                OnStateChanged(this, EventArgs.Empty);
                _run = true;

                // Only a client, not a driver host, restores window parameters, applies the
                // polyscreen layout read from CommonConst.SplSrcFilePath and sets the renderer
                // surface format.
                if (!App.ClientContext.IsDriverHost)
                {
                    App.ClientContext.Polyscreen.LoadWindowParams();
                    App.ClientContext.Polyscreen.SetPolyscreen(NewDriver.PolyscreenSettingsEx.Load(CommonConst.SplSrcFilePath));
                    App.ClientContext.Polyscreen.SetMaxCellsVisible();
                    avc_dec.SetSurfaceFormatInRenderer(App.GetVideoSurfaseFormat());
                }
                // Subscribed last, so server messages are handled only after the setup above has
                // finished.
                App.ClientContext.Messager.InputMessageEvent += Instance_InputMessageEvent;
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException);
                // A failure during loading shuts the whole application down instead of leaving a
                // half-initialised window.
                System.Windows.Application.Current.Shutdown();
            }
        }

        ///// <summary>
        ///// Обработчик сообщений от сервера
        ///// </summary>
        ///// <param name="inputMessage"></param>
        private void Instance_InputMessageEvent(InputMessage inputMessage)
        {
            try
            {
                if (App.ForceExit) return;
                
                switch (inputMessage.Command.Commands)
                {
                    case MessageCommands.DeleteRecognizeToken:
                    case MessageCommands.AddNewRecognizeToken:
                    case MessageCommands.EditRecognizeToken:
                    case MessageCommands.AddNewSource:
                    case MessageCommands.DeleteSource:
                    case MessageCommands.EditSource:
                    case MessageCommands.SendSourceData:
                    case MessageCommands.SendSourceConfig:
                    case MessageCommands.Reconnect:
                    case MessageCommands.SendRecognizeToken:
                    case MessageCommands.SendRecognizeTokenConfig:
                    case MessageCommands.EditRecognizeTokenStateInDb:
                        // These commands run on the thread pool, so the thread that raised the
                        // message event returns at once; their DoWork is not tied to the UI
                        // thread.
                        Task.Run(() =>
                        {
                            try
                            {
                                inputMessage.Command.DoWork(inputMessage.GUID, inputMessage.ID);
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException);
                            }
                            finally
                            {
                                // The message is disposed whether DoWork succeeds or throws.
                                inputMessage.Dispose();
                                inputMessage = null;
                            }
                        });

                        break;
                    case MessageCommands.ChangeRecognizeTokenState:
                        Logger.WriteEntry("Не реализованая команда CommandsHelper.Commands.ChangeRecognizeTokenState");
                        break;
                    default:
                        // Invoke at Send priority blocks the thread that raised the event until
                        // DoWork has finished on the UI thread, so these commands are handled in
                        // order.
                        Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                        {
                            try
                            {
                                inputMessage.Command.DoWork(inputMessage.GUID, inputMessage.ID);
                                if (inputMessage.Command.Commands == MessageCommands.TerminateProgram)
                                {
                                    // Clearing _run comes before Close so that Window_Closing lets
                                    // the close go ahead instead of cancelling it.
                                    _run = false;
                                    ShowTrayIcon(false);
                                    Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException);
                            }
                            finally
                            {
                                inputMessage.Dispose();
                                inputMessage = null;
                            }
                        }));
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException);
            }
        }

        /// <summary>
        /// Обработчик изменения состояния окна
        /// </summary>
        /// <param name="sender">Объект отправитель события</param>
        /// <param name="args">Аргументы события</param>
        private void OnStateChanged(object sender, EventArgs args)
        {
            try
            {
                // Either the real state or a forced stored state of Minimized hides the window;
                // Maximized or Normal with a stored state other than Minimized leaves it shown.
                if (WindowState == WindowState.Minimized || _storedWindowState == WindowState.Minimized)
                {
                    Hide();
                    // The balloon reuses whatever BalloonTipText was set last, which may be a text
                    // left by ShowTrayIcon(string, int) or SetNotifyIconText rather than the
                    // constructor's.
                    if (_notifyIcon != null && !_run) _notifyIcon.ShowBalloonTip(2000);
                }

                // Recording the current state here undoes the forced Minimized, so the forcing
                // lasts for a single call.
                _storedWindowState = WindowState;
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException);
            }
        }

        /// <summary>
        /// Обработчик изменения видимости окна
        /// </summary>
        /// <param name="sender">Объект отправитель события</param>
        /// <param name="args">Аргументы события</param>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                CheckTrayIcon();
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException);
            }
        }

        /// <summary>
        /// Функция, отображающая значок в трее
        /// </summary>
        private void CheckTrayIcon()
        {
            // Keeps the icon visible exactly while the window is hidden, and hidden while the
            // window is shown.
            ShowTrayIcon(!IsVisible);
        }

        /// <summary>
        /// Показать/скрыть иконку в трее
        /// </summary>
        /// <param name="show">True-Показать, False-Скрыть</param>
        public void ShowTrayIcon(bool show)
        {
            // The icon is created in the constructor, so the null check matters only for callers
            // that run before it.
            if (_notifyIcon != null)
                _notifyIcon.Visible = show;
        }

        /// <summary>
        /// Отображает сообщение в трее
        /// </summary>
        /// <param name="text">Текст сообщения</param>
        /// <param name="time">Длительность отображения</param>
        public void ShowTrayIcon(string text, int time)
        {
            if (_notifyIcon == null)
                return;

            // Sets the Info icon and replaces the balloon text, so later balloons from
            // OnStateChanged show this text as well.
            _notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            _notifyIcon.BalloonTipText = text;
            _notifyIcon.ShowBalloonTip(time);
        }

        /// <summary>
        /// Обработчик закрытия окна
        /// </summary>
        /// <param name="sender">Объект отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Window parameters are saved on every close attempt, including the ones cancelled
                // while _run is true.
                App.ClientContext.Polyscreen.SaveWindowParams();

                _storedWindowState = WindowState.Minimized;
                // While the client is running, a close is turned into a hide to the tray; only
                // after TerminateProgram clears _run does the close go through.
                e.Cancel = _run;
                OnStateChanged(this, EventArgs.Empty);
                // The icon is hidden only when the close goes ahead. When it is cancelled, the
                // OnIsVisibleChanged handler shows it as the hide above changes visibility.
                if (!e.Cancel) _notifyIcon.Visible = false;
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException);
            }
        }

        /// <summary>
        /// Выводит текст на компонент отображения в трее
        /// </summary>
        /// <param name="text">Текст</param>
        public static void SetNotifyIconText(string text)
        {
            if (_notifyIcon == null)
                return;

            // Same as ShowTrayIcon(string, int) but with a Warning icon and a fixed two-second
            // duration. Being static, it can be called without a window reference.
            _notifyIcon.BalloonTipIcon = ToolTipIcon.Warning;
            _notifyIcon.BalloonTipText = text;
            _notifyIcon.ShowBalloonTip(2000);
        }
    }
}
