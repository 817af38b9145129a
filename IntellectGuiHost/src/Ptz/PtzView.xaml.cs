/*
 * Code-behind for the PTZ control window. Pressing a direction or zoom button starts the matching
 * movement command through PtzViewModel, and releasing it sends a stop. On load it restores the
 * saved position and speed and makes the native main window its owner. On close it notifies
 * listeners, saves position and speed, disposes the view model and brings the main window forward.
 * SetWindowState lets other threads change the window state.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using IntellectGuiHost.Properties;
using IntellectModels;
using IntellectGuiHost.Config.Common;

namespace IntellectGuiHost.Ptz
{
    /// <summary>
    /// Interaction logic for PtzView.xaml
    /// </summary>
    public partial class PtzView
    {
        private readonly IntPtr _mainWindowHandle;

        public PtzView(IntPtr mainWindowHandle, PtzViewModel ptzViewModel)
        {
            ViewModel = ptzViewModel;
            _mainWindowHandle = mainWindowHandle;

            InitializeComponent();
            Loaded += OnLoaded;
        }

        public PtzViewModel ViewModel { get; private set; }

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event EventHandler OnClosedWindow = (c, d) => { };

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // Raised before the settings are saved, and Speed is read before the view model is
                // disposed below; an exception here skips the saving but not the cleanup.
                OnClosedWindow(this, new EventArgs());
                Settings.Default.PtzViewSpeed = ViewModel.Speed;
                Settings.Default.PtzViewLocation = new System.Drawing.Point((int)Left, (int) Top);
                Settings.Default.Save();
            }
            catch
            {
            }

            if(ViewModel != null)
                ViewModel.Dispose();
            ViewModel = null;
            NativeMethods.ForceWindowIntoForeground(_mainWindowHandle);
            base.OnClosed(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            try
            {
                var location = Settings.Default.PtzViewLocation;
                if (Helper.ScreenExist(location.X, location.Y))
                {
                    Left = location.X;
                    Top = location.Y;
                }
                // The saved speed is applied even when the saved position is rejected.
                ViewModel.Speed = Settings.Default.PtzViewSpeed;
            }
            catch
            {
            }

            // Removed after the restore so the owner setup below runs only once.
            Loaded -= OnLoaded;

            var windowHandle = new WindowInteropHelper(this).Handle;
            NativeMethods.SetWindowLong(windowHandle, NativeMethods.GWL_HWNDPARENT, (int)_mainWindowHandle);
            NativeMethods.ForceForegroundWindow(windowHandle);
        }

        public void SetWindowState(WindowState state)
        {
            // Marshalled to the UI thread with BeginInvoke, so it returns at once and can be
            // called from any thread.
            Dispatcher?.BeginInvoke((Action)(() =>
            {
                if (WindowState != state)
                {
                    WindowState = state;
                }
            }));
        }

        private void PtzControlBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Every release sends a stop, whichever button was pressed.
                ViewModel?.RunPtzCommand(PtzCommand.PelcocStopMove);
            }
            catch (Exception)
            {
            }

        }

        private PtzCommand GetPtzCommand(Button btn)
        {
            // Commands are chosen by the button's Name, so renaming a button in the XAML needs a
            // matching case here.
            switch (btn.Name)
            {
                case "LeftUpBtn":
                    return PtzCommand.PelcocMoveUpLeft;
                case "UpBtn":
                    return PtzCommand.PelcocMoveUp;
                case "RightUpBtn":
                    return PtzCommand.PelcocMoveUpRight;
                case "LeftBtn":
                    return PtzCommand.PelcocMoveLeft;
                case "RightBtn":
                    return PtzCommand.PelcocMoveRight;
                case "LeftDownBtn":
                    return PtzCommand.PelcocMoveDownLeft;
                case "RightDownBtn":
                    return PtzCommand.PelcocMoveDownRight;
                case "DownBtn":
                    return PtzCommand.PelcocMoveDown;
                case "ZoomNearBtn":
                    return PtzCommand.PelcocZoomTele;
                case "ZoomFarBtn":
                    return PtzCommand.PelcocZoomWide;
                default:
                    // The mouse-down handler catches this throw, so a button without a case sends
                    // nothing.
                    throw new Exception($"Нет команды для элемента {btn.Name}");
            }
        }

        private void PtzControlBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var b = sender as Button;
                if (b == null)
                    return;

                var cmd = GetPtzCommand(b);
                ViewModel?.RunPtzCommand(cmd);
            }
            catch (Exception)
            {
            }
        }
   }
}
