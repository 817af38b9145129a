/*
 * Code-behind that ties the configuration window to a ConfigViewModel and to the native main
 * window. On load it restores the saved placement, makes the main window its owner, removes the
 * minimize box and gives the view model its dispatcher and handle before loading data. On close it
 * saves the placement, returns focus to the main window and disposes the view model. The view
 * model can veto closing and can also close the window through its Close event. An open validation
 * popup is moved along with the window.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Security.Principal;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using IntellectGuiHost.Config.ViewModels;
using IntellectModels;
using IntellectGuiHost.Properties;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using IntellectGuiHost.Config.Common;
using IntellectModels.ConfigModels;
using Application = System.Windows.Application;
using Point = System.Windows.Point;

namespace IntellectGuiHost.Config
{
    /// <summary>
    /// Interaction logic for ConfigView.xaml
    /// </summary>
    public partial class ConfigView
    {
        private readonly IntPtr _mainWindowHandle;

        private Popup _validationErrPopup;
        private double _left;
        private double _top;

        public ConfigViewModel ViewModel { get; private set; }

        public ConfigView(IntPtr mainWindowHandle, ConfigViewModel viewModel)
        {
            _mainWindowHandle = mainWindowHandle;

            ViewModel = viewModel;
            Closing += OnClosing;

            InitializeComponent();
            Loaded += OnLoaded;
            ViewModel.Close += ViewModelOnClose;
        }

        private void OnClosing(object sender, CancelEventArgs args)
        {
            // Every close attempt, whether from the title bar, Escape or the view model's Close
            // event, is cancelled while CanCloseView returns false.
            args.Cancel = !ViewModel.CanCloseView();
        }

        private void ViewModelOnClose(object sender, EventArgs eventArgs)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // Placement is saved as whole pixels; a failure to save is ignored so the close
                // still completes.
                Settings.Default.ConfigViewLocation = new System.Drawing.Point((int)Left, (int)Top);
                Settings.Default.ConfigViewSize = new System.Drawing.Size((int)Width, (int)Height);
                Settings.Default.Save();
            }
            catch
            {
            }

            NativeMethods.ForceWindowIntoForeground(_mainWindowHandle);
            var tmpViewModel = ViewModel;
            ViewModel = null;
            if (tmpViewModel != null)
            {
                tmpViewModel.Dispose();
                // The Close handler is detached so the disposed view model keeps no reference to
                // this window.
                tmpViewModel.Close -= ViewModelOnClose;
            }
            _validationErrPopup = null;
            base.OnClosed(e);
        }

        private async void OnLoaded(object sender,RoutedEventArgs routedEventArgs)
        {
            // Unsubscribed first so the setup below runs once even if Loaded is raised again.
            Loaded -= OnLoaded;

            try
            {
                try
                {
                    var left = Settings.Default.ConfigViewLocation.X;
                    var top = Settings.Default.ConfigViewLocation.Y;
                    // The position is restored only if a screen lies at the saved point, while the
                    // saved size is applied regardless.
                    if (Helper.ScreenExist(left, top))
                    {
                        Left = left;
                        Top = top;
                    }
                    Width = Settings.Default.ConfigViewSize.Width;
                    Height = Settings.Default.ConfigViewSize.Height;
                }
                catch
                {
                }

                // Baseline for ConfigView_OnLocationChanged, taken after the restore so the first
                // move is measured from the final position.
                _left = Left;
                _top = Top;

                var windowHandle = new WindowInteropHelper(this).Handle;

                // Setting GWL_HWNDPARENT makes the native main window the owner of this window.
                NativeMethods.SetWindowLong(windowHandle, NativeMethods.GWL_HWNDPARENT, (int)_mainWindowHandle);
                var windowStyle = NativeMethods.GetWindowLong(windowHandle, NativeMethods.GWL_STYLE);
                NativeMethods.SetWindowLong(windowHandle, NativeMethods.GWL_STYLE, windowStyle & ~NativeMethods.WS_MINIMIZEBOX);
                NativeMethods.ForceForegroundWindow(windowHandle);

                ViewModel.ConfigDispatcher = Dispatcher;
                ViewModel.ConfigHandle = windowHandle;

                // The model check starts only after StartLoadData completes; an exception from
                // either ends the sequence and is logged at Release level.
                await ViewModel.StartLoadData();
                await ViewModel.CheckAnalyticModels();
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + ex.StackTrace + ex.InnerException, LoggerMsgLevel.Release);
            }
        }

        private void ValidationPopup_OnOpened(object sender, EventArgs e)
        {
            try
            {
                _validationErrPopup = sender as Popup;
            }
            catch (Exception)
            {
            }
        }

        private void ConfigView_OnLocationChanged(object sender, EventArgs e)
        {
            try
            {
                if (_validationErrPopup != null && _validationErrPopup.IsOpen)
                {
                    // The offset is set to the movement since the previous event: moving from Left
                    // 100 to 130 gives HorizontalOffset 30.
                    _validationErrPopup.HorizontalOffset = Left - _left;
                    _validationErrPopup.VerticalOffset = Top - _top;
                }
                _left = Left;
                _top = Top;
            }
            catch (Exception)
            {
            }
        }

        private void ConfigView_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key != Key.Escape)
                    return;
                Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
