/*
 * Root of the device tree. It holds driver and screen settings as in-memory objects that
 * UpdateModel replaces wholesale, and it adds registrators as children.
 */
using Intellect.Common;
using Fors.Bastion.Com;
using IntellectModels;



using System;
using ESProm.Bastion.IKDv2;
using IntellectModels.ConfigModels;

namespace Intellect.Models
{
    public class DriverModel : DeviceModel
    {

        public DriverSettings DrvSettings { get; set; } = new DriverSettings();

        public PolyscreenSettings ScreenSettings { get; set; } = new PolyscreenSettings();

        public DriverModel(IBSubDevice coreDevice, DeviceModel parent, IBCore2 core) : base(coreDevice, parent, core)
        {
            // The root starts selected and expanded, and its stored internal type is always set to
            // driver.
            IsSelected = true;
            IsExpanded = true;
            InternalType = InternalDevType.Driver;
        }

        protected override void PrepareNewNestedCoreDevice(IBSubDevice coreDevice, DeviceInfoModel model)
        {
            try
            {
                // The base call comes first so that the stored internal type, which decides
                // registrator versus recognition server in Create, is set before naming; errors
                // are logged and swallowed.
                base.PrepareNewNestedCoreDevice(coreDevice, model);
                coreDevice.Name = model.Name;
            }
            catch (Exception e)
            {

                Utils.SendDebugMessage($@"{e.Message}{e.StackTrace}{e.InnerException}");
            }
            
        }

        protected override int GetTypeForNestedDevice()
        {
            return (int)DevType.Registrator;
        }

        public override void UpdateModel(DeviceInfoModel model)
        {
            base.UpdateModel(model);
            DrvSettings = (model as DriverInfoModel).Settings;
            ScreenSettings = (model as DriverInfoModel).ScreenSettings;
        }
    }
}
