/*
 * Manages one PTZ window. The first ShowWindow call sets _isOpen under a lock and queues creation
 * of the view and its view model on the WPF dispatcher. Later calls reuse the open window: they
 * switch its model to the new camera and restore it. The _isOpen flag is cleared when the window
 * raises its closed event, or when CloseWindow runs on the window's dispatcher. SetWindowState,
 * CloseWindow and Dispose all work through the current view reference and do nothing when there is
 * no view.
 */
using System;
using System.Windows;
using IntellectGuiHost.Config;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Ptz
{
    public class PtzShowSingle
    {
        /// <summary>
        /// The window on screen. It is null until the dispatcher has built it, and null again after
        /// the window reports it has closed.
        /// </summary>
        private PtzView _ptzView = null;
        private readonly object _syncShowObj = new object();
        /// <summary>
        /// Set before the view exists. A second ShowWindow that arrives before the dispatcher has
        /// built the window therefore takes the update branch instead of creating another window.
        /// </summary>
        private bool _isOpen = false;
        private IClientProxySdk _sdk;
        
        public PtzShowSingle(IClientProxySdk sdk)
        {
            _sdk = sdk;
        }

        /// <summary>
        /// Runs on the dispatcher thread. The closed handler is attached before Show so that
        /// OnClosedPtzWindow can reset the state; any failure while building or showing the window
        /// is only logged.
        /// </summary>
        private void PtzViewRoutine(PtzViewModel viewModel, IntPtr parentWindowHandle)
        {
            try
            {
                _ptzView = new PtzView(parentWindowHandle, viewModel) { Topmost = true };
                _ptzView.OnClosedWindow += OnClosedPtzWindow; ;
                _ptzView.Show();
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + "\n" + e.StackTrace + "\n" + e.InnerException, LoggerMsgLevel.Release);
            }
        }

        public void ShowWindow(GuiCamInfo camera, IntPtr parenWindowHandle)
        {
            try
            {
                // The lock makes the check and set of _isOpen atomic across calling threads. The
                // window itself is created later, asynchronously.
                lock (_syncShowObj)
                {
                    if (!_isOpen)
                    {
                        _isOpen = true;
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            PtzViewOpen(camera, parenWindowHandle);
                        }));
                    }
                    else
                    {
                        // Reuses the existing window: it switches it to the new camera and brings
                        // it back from minimized.
                        _ptzView?.ViewModel?.UpdateModel(camera);
                        _ptzView.SetWindowState(WindowState.Normal);                          
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + e.StackTrace, LoggerMsgLevel.Release);
            }
        }

        public void SetWindowState(bool visible)
        {
            // true restores the window to Normal and false minimizes it.
            _ptzView?.SetWindowState(visible ? WindowState.Normal : WindowState.Minimized);
        }

        public void CloseWindow()
        {
            // Queued on the window's own dispatcher so that Close runs on the thread that owns the
            // window. When there is no view, nothing is queued.
            _ptzView?.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Checked again on the dispatcher, because the window may have closed between
                // queuing and running.
                if (!_isOpen)
                {
                    return;
                }

                _ptzView?.Close();
                _isOpen = false;
            }));
        }

        private void PtzViewOpen(GuiCamInfo camera, IntPtr parentWindowHandle)
        {
            var viewModel = new PtzViewModel(camera, _sdk);
            PtzViewRoutine(viewModel, parentWindowHandle);
        }

        /// <summary>
        /// Handles the view's close event. It detaches itself and drops the reference, so the next
        /// ShowWindow builds a fresh window.
        /// </summary>
        private void OnClosedPtzWindow(object sender, EventArgs e)
        {
            try
            {
                if (_ptzView != null)
                {
                    _ptzView.OnClosedWindow -= OnClosedPtzWindow;
                    _ptzView = null;
                }

                _isOpen = false;
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            try
            {
                // Closes the window on its dispatcher, but only once it is loaded. _isOpen is not
                // reset here.
                _ptzView?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        if (_ptzView == null)
                        {
                            return;
                        }
                        else if (_ptzView.IsLoaded)
                        {
                            _ptzView.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteEntry(e.Message + e.StackTrace, LoggerMsgLevel.Release);
                    }
                }));
            }
            catch (Exception)
            {
                return;
            }
        }
    }
}
