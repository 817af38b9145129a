/*
 * Holds the state of the PTZ window and sends camera commands through IClientProxySdk off the UI
 * thread. Speed and preset are kept as bindable values, and the camera can be replaced through
 * UpdateModel.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IntellectGuiHost.Config;
using IntellectGuiHost.Config.Common;
using IntellectGuiHost.Config.ViewModels;
using IntellectModels;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Ptz
{
    public class PtzViewModel : BaseViewModel
    {
        /// <summary>
        /// These defaults apply until PtzView restores the saved speed.
        /// </summary>
        private int _speed = 20;
        private int _preset = 1;

        public PtzViewModel(GuiCamInfo camera, IClientProxySdk sdk)
        {
            _camera = camera;
            _sdk = sdk;
        }

        public string CameraName => _camera?.Name;

        public int Speed
        {
            get => _speed;
            set
            {
                if (_speed == value)
                    return;
                _speed = value;
                OnPropertyChanged(nameof(Speed));
            }
        }

        public int Preset
        {
            get => _preset;
            set
            {
                if (_preset == value)
                    return;
                _preset = value;
                OnPropertyChanged(nameof(Preset));
            }
        }

        public bool IsPtzEnabled => _camera.IsPtz;

        #region CallPtzPresetCommand
        private RelayCommand _presetCallCommand;

        public ICommand PresetCallCommand => _presetCallCommand ?? (_presetCallCommand = new RelayCommand(CallPtzPreset));

        private async void CallPtzPreset()
        {
            try
            {
                // The blocking SDK call runs on the thread pool; any failure is swallowed, so a
                // preset call gives no feedback.
                await Task.Run(() => _sdk.PtzCallPreset(_preset, _camera));
            }
            catch (Exception)
            {
            }
        }
        #endregion

        public void UpdateModel(GuiCamInfo camera)
        {
            _camera = camera;
            // Both derived properties read _camera, so both are raised after the swap.
            RaisePropertyChanged(nameof(CameraName));
            RaisePropertyChanged(nameof(IsPtzEnabled));
        }

        /// <summary>
        /// Each press or release is queued behind the previous one, so a stop reaches the host
        /// after the move it follows.
        /// </summary>
        public async void RunPtzCommand(PtzCommand cmd)
        {
            try
            {
                Task task;
                lock (_ptzLock)
                {
                    // The lock makes reading and replacing _ptzTask one step, so two quick calls
                    // cannot chain onto the same predecessor. ContinueWith runs after the previous
                    // task ends, however it ended, and Speed and _camera are read at that point
                    // rather than when the command was queued.
                    task = _ptzTask = _ptzTask.ContinueWith(_ => _sdk.PtzExecuteCommand(cmd, Speed, _camera), TaskScheduler.Default);
                }
                // Exceptions from the SDK call surface here and are dropped.
                await task;
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            try
            {
                _camera = null;

                if (_presetsList != null)
                {
                    _presetsList.Clear();
                    _presetsList = null;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
            _sdk = null;
        }

        private ObservableCollection<int> _presetsList;

        /// <summary>
        /// Built on first access with presets 1 through 256.
        /// </summary>
        public ObservableCollection<int> PresetsList => _presetsList ?? (_presetsList = new ObservableCollection<int>(Enumerable.Range(1, 256)));
        private GuiCamInfo _camera;
        private IClientProxySdk _sdk;
        private readonly object _ptzLock = new object();
        /// <summary>
        /// Starts as an already completed task so the first command runs without waiting.
        /// </summary>
        private Task _ptzTask = Task.FromResult(0);
    }
}
