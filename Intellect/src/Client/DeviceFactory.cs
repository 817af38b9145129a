/*
 * Picks the working device class by the model's runtime type, passing the parent and root on, and
 * calls Initialize before returning it.
 */
using Intellect.Models;

namespace Intellect.Client
{
    /// <summary>
    /// Builds the working device of each model and starts it; other models give null.
    /// </summary>
    public static class DeviceFactory
    {
        public static Device Create(DeviceModel model, Device parent, IntDrvClass root)
        {
            Device device;
            switch (model)
            {
                case DriverModel driver:
                    device = new DriverDevice(driver, parent, root);
                    break;
                case RegistratorModel registrator:
                    device = new Registrator(registrator, parent, root, true);
                    break;
                case RecognizeServerModel server:
                    device = new RecognizeServer(server, parent, root);
                    break;
                case CameraModel camera:
                    device = new Camera(camera, parent, root);
                    break;
                default:
                    // Nothing is built or initialised for an unmatched model.
                    return null;
            }
            // Runs only for devices created here, so each returned device has already been
            // initialised.
            device.Initialize();
            return device;
        }
    }
}
