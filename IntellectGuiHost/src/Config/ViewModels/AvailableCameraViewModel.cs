/*
 * Wraps a GuiCamInfo for binding and writes Name and Input straight through to the wrapped
 * instance, which Model returns, so edits show up in it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.ViewModels
{
    public class AvailableCameraViewModel : BaseViewModel
    {
        private readonly GuiCamInfo _guiCamInfo;

        /// <summary>
        /// Creates one view model per item, in input order, inside a new collection.
        /// </summary>
        public static ObservableCollection<AvailableCameraViewModel> Create(IEnumerable<GuiCamInfo> camInfoList)
        {
            var collection = new ObservableCollection<AvailableCameraViewModel>();
            foreach (var info in camInfoList)
            {
                collection.Add(new AvailableCameraViewModel(info));
            }

            return collection;
        }

        public AvailableCameraViewModel(GuiCamInfo guiCamInfo)
        {
            _guiCamInfo = guiCamInfo;
            InitName();
        }

        private void InitName()
        {
            if (_guiCamInfo == null)
                return;

            // A missing or empty name is filled in on the model itself and numbered from one:
            // Input 0 gives the suffix 1.
            if (string.IsNullOrEmpty(_guiCamInfo.Name))
            {
                _guiCamInfo.Name = $"Камера {Input + 1}";
            }
        }

        public string Name
        {
            get => _guiCamInfo.Name;
            set
            {
                // Setters raise PropertyChanged only when the value actually changes.
                if (_guiCamInfo.Name == value)
                    return;
                _guiCamInfo.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public int Input
        {
            get => _guiCamInfo.Input;
            set
            {
                if (_guiCamInfo.Input == value)
                    return;
                _guiCamInfo.Input = value;
                OnPropertyChanged(nameof(Input));
            }
        }

        public GuiCamInfo Model => _guiCamInfo;
    }
}
