/*
 * Driver node whose children are registrators, either video recorders or recognize servers. The
 * constructor copies the driver and screen settings and rebuilds each nested info model through
 * DeviceModelFactory. When a child is added through DeviceModel.AddNestedDevice,
 * PrepareNewNestedDeviceModel dispatches on the child's kind to a PrepareModel overload. That
 * overload fills default connection values and a numbered name that is unique among the siblings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using IntellectModels;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.Models
{
    public class DriverModel : DeviceModel
    {
        public DriverSettings DrvSettings { get; set; } = new DriverSettings();

        public PolyscreenSettings ScreenSettings { get; set; } = new PolyscreenSettings();
        public DriverModel(DeviceInfoModel model, IClientProxySdk clientSdk)
            : base(model, clientSdk)
        {
            _nestedDeviceList = new List<DeviceModel>();

            var driver = (DriverInfoModel)model;
            DrvSettings = driver.Settings;
            ScreenSettings = driver.ScreenSettings;

            // When Nested is null, the lifted comparison with null is false, so no children are
            // created.
            for (int i = 0; i < driver.Nested?.Count; ++i)
            {
                _nestedDeviceList.Add(DeviceModelFactory.Create(driver.Nested[i], Sdk));
            }
        }

        /// <summary>
        /// Sets the default login, password, ports and loopback host, then picks the lowest number
        /// from 1 that no sibling name uses, compared case-insensitively; with siblings numbered 1
        /// and 2, the new recorder gets 3. Any existing name is overwritten, unlike camera naming
        /// in DvrModel. The HasNestedDevice check only shortcuts the loop, since All on an empty
        /// list is true.
        /// </summary>
        private void PrepareModel(DvrModel dvrModel)
        {
            if (dvrModel == null)
            {
                throw new InvalidOperationException("Модель должна быть задана");
            }

            dvrModel.Login = "guest";
            dvrModel.Password = "guest";
            dvrModel.Port = 8085;
            dvrModel.RtspPort = 554;
            dvrModel.HttpServerPort = 40000;
            dvrModel.HttpScriptPort = 80;
            dvrModel.Host = "127.0.0.1";

            var i = 1;
            var tempName = $"Видеорегистратор {i}";

            if (!HasNestedDevice)
            {
                dvrModel.Name = tempName;
                return;
            }

            while (true)
            {
                if (NestedDeviceList.All(x => !string.Equals(x.Name, tempName, StringComparison.OrdinalIgnoreCase)))
                {
                    dvrModel.Name = tempName;
                    return;
                }

                tempName = $"Видеорегистратор {++i}";
            }
        }

        /// <summary>
        /// Uses the same naming scheme as the recorder overload with its own prefix; only host and
        /// port get defaults, on a different loopback address.
        /// </summary>
        private void PrepareModel(RecognizeServerModel model)
        {
            if (model == null)
            {
                throw new InvalidOperationException("Модель должна быть задана");
            }

            model.Host = "127.0.0.2";
            model.Port = 35555;

            var i = 1;
            var tempName = $"Сервер распознавания {i}";

            if (!HasNestedDevice)
            {
                model.Name = tempName;
                return;
            }

            while (true)
            {
                if (NestedDeviceList.All(x => !string.Equals(x.Name, tempName, StringComparison.OrdinalIgnoreCase)))
                {
                    model.Name = tempName;
                    return;
                }

                tempName = $"Сервер распознавания {++i}";
            }
        }

        /// <summary>
        /// Any exception is caught and dropped, including the one thrown for a child that is
        /// neither a recorder nor a recognize server. AddNestedDevice therefore still appends the
        /// child with whatever values its template gave it.
        /// </summary>
        protected override void PrepareNewNestedDeviceModel(DeviceModel deviceModel)
        {
            try
            {
                base.PrepareNewNestedDeviceModel(deviceModel);

                switch (deviceModel.GetInternalDevType())
                {
                    case InternalDevType.DVR:
                        PrepareModel(deviceModel as DvrModel);
                        break;

                    case InternalDevType.RecognizeServer:
                        PrepareModel(deviceModel as RecognizeServerModel);
                        break;

                    default:
                        throw new InvalidEnumArgumentException($"Неверное значение типа для вложенного устройства {deviceModel.GetInternalDevType()}");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Used for the empty template built when no template is passed, for recorders and
        /// recognize servers alike.
        /// </summary>
        protected override int GetTypeCodeForNestedDevice()
        {
            return DevTypeCode.Server; // код регистратора
        }

        public override InternalDevType GetInternalDevType()
        {
            return InternalDevType.Driver;
        }
    }
}
