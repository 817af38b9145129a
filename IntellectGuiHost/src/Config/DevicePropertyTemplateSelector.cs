/*
 * Chooses which of four templates shows a device's properties, going by the device's Type.
 */
using System.Windows;
using System.Windows.Controls;

namespace IntellectGuiHost.Config
{
    public class DevicePropertyTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DriverTemplate { get; set; }
        public DataTemplate DvrTemplate { get; set; }
        public DataTemplate CameraTemplate { get; set; }
        public DataTemplate RecognizeServerTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
                return null;

            // Any non-null item must be a DeviceViewModel or this cast throws; null items and
            // unlisted device types get no template, which leaves WPF's default presentation.
            var deviceViewModel = (ViewModels.DeviceViewModel)item;
            switch (deviceViewModel.Type)
            {
                case IntellectModels.InternalDevType.Driver:
                    return DriverTemplate;
                case IntellectModels.InternalDevType.Registrator:
                    return DvrTemplate;
                case IntellectModels.InternalDevType.Camera:
                    return CameraTemplate;
                case IntellectModels.InternalDevType.RecognizeServer:
                    return RecognizeServerTemplate;
                default:
                    return null;
            }
        }
    }
}
