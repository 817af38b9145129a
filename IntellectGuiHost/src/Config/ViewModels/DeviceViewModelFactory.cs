/*
 * Maps each concrete DeviceModel type to a constructor for its view model, and Create builds one
 * for each model, including every nested model handled by DeviceViewModel. Lookup uses the exact
 * runtime type, so a subclass of a mapped model is not matched and Create returns null for it.
 */
using IntellectGuiHost.Config.Models;
using System;
using System.Collections.Generic;

namespace IntellectGuiHost.Config.ViewModels
{
    public static class DeviceViewModelFactory
    {
        private static readonly Dictionary<Type, Func<DeviceModel, DeviceViewModel, ConfigViewModel, DeviceViewModel>> CreationMap =
            new Dictionary<Type, Func<DeviceModel, DeviceViewModel, ConfigViewModel, DeviceViewModel>>()
            {
                { typeof(DriverModel), (model, parent, root) => new DriverViewModel(model, parent, root)},
                { typeof(DvrModel), (model, parent, root) => new DvrViewModel(model, parent, root)},
                { typeof(CameraModel), (model, parent, root) => new CameraViewModel(model, parent, root)},
                { typeof(RecognizeServerModel), (model, parent, root) => new RecognizeServerViewModel(model, parent, root)},
            };
        public static DeviceViewModel Create(DeviceModel deviceModel, DeviceViewModel parentViewModel, ConfigViewModel rootViewModel)
        {
            DeviceViewModel result = null;
            if (CreationMap.TryGetValue(deviceModel.GetType(), out Func<DeviceModel, DeviceViewModel, ConfigViewModel, DeviceViewModel> proc))
            {
                result = proc(deviceModel, parentViewModel, rootViewModel);
            }
            if (result != null)
            {
                // Initialize runs only after the whole constructor chain has finished, so
                // overrides see a fully built object; it is skipped when no view model was
                // created.
                result.Initialize();
            }
            return result;
        }
    }
}
