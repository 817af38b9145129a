using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IntellectGuiHost.Config.Models;
using IntellectGuiHost.Config.ViewModels;
using IntellectModels;
using IntellectModels.ConfigModels;
using Newtonsoft.Json;
using Xunit;

namespace IntellectGuiHost.Tests
{
    /// <summary>
    /// Round-trip tests of the configuration tree against FakeDriver, which keeps the stored
    /// configuration as JSON in ConfigJson.
    /// </summary>
    public class ConfigTests
    {
        /// <summary>
        /// Builds a stored config with one driver holding a recorder (sdn 2) and a recognition
        /// server (sdn 5). The recorder has one camera (sdn 3, input 0) whose licence child (sdn 4)
        /// is unlicensed. Record time is stored in seconds, so 120 here.
        /// </summary>
        private static FakeDriver DriverWithRecorder()
        {
            var camera = new CameraInfoModel
            {
                Sdn = 3, Name = "Вход", Input = 0, ArchiveRecordTime = 120,
                Nested = new List<LicenseInfoModel> { new LicenseInfoModel { Sdn = 4, IsLicensed = false } }
            };
            var config = new ConfigInfoModel
            {
                DriverInfoModels = new List<DriverInfoModel>
                {
                    new DriverInfoModel
                    {
                        Sdn = 1, Name = "Intellect", Settings = new DriverSettings(), ScreenSettings = new PolyscreenSettings(),
                        Nested = new List<RegistratorInfoModel>
                        {
                            new RegistratorInfoModel { Sdn = 2, Name = "Видеорегистратор 1", HostName = "127.0.0.1", Port = 8085, Login = "guest", Password = "guest", Nested = new List<CameraInfoModel> { camera } },
                            new RegistratorInfoModel { Sdn = 5, Name = "Сервер распознавания 1", HostName = "127.0.0.2", Port = 35555, IsRecognizeServer = true }
                        }
                    }
                }
            };
            return new FakeDriver { ConfigJson = JsonConvert.SerializeObject(config) };
        }

        /// <summary>
        /// The data has to be loaded first, because the view-model tree is built from the single
        /// loaded driver instance and Single() throws when there is none.
        /// </summary>
        private static async Task<DriverViewModel> LoadTree(ConfigModel model)
        {
            await model.LoadDataAsync(CancellationToken.None);
            return (DriverViewModel)DeviceViewModelFactory.Create(model.DriverInstanceList.Single(), null, new ConfigViewModel(model));
        }

        /// <summary>
        /// Each error is expected to be a string, and Cast throws if one is not.
        /// </summary>
        private static string[] Errors(BaseViewModelWithValidation vm, string property) => vm.GetErrors(property).Cast<string>().ToArray();

        [Fact]
        public async Task ConfigIsLoadedSavedAndClosedThroughTheDriver()
        {
            var driver = DriverWithRecorder();
            var model = new ConfigModel(driver);

            await model.LoadDataAsync(CancellationToken.None);
            // Stored order is kept, so the recorder comes first and the recognition server last.
            var dvr = (DvrModel)model.DriverInstanceList.Single().NestedDeviceList.First();
            var camera = (CameraModel)dvr.NestedDeviceList.Single();
            Assert.IsType<RecognizeServerModel>(model.DriverInstanceList.Single().NestedDeviceList.Last());
            // The 120 stored seconds load as 2 minutes. On save, 5 minutes goes back as 300
            // seconds (checked below).
            Assert.Equal(2, camera.ArchiveRecordTime.Value);
            Assert.Equal(TimeIntervalType.Min, camera.ArchiveRecordTime.Type);
            Assert.False(camera.AnalyticLicense.IsDeviceLicensed);

            dvr.Port = 9000;
            camera.ArchiveRecordTime = new TimeInterval(TimeIntervalType.Min, 5);
            await model.SaveDataAsync(CancellationToken.None);

            var stored = JsonConvert.DeserializeObject<ConfigInfoModel>(driver.ConfigJson).DriverInfoModels.Single();
            Assert.Equal(new[] { false, true }, stored.Nested.Select(x => x.IsRecognizeServer));
            Assert.Equal(9000, stored.Nested[0].Port);
            Assert.Equal(300, stored.Nested[0].Nested.Single().ArchiveRecordTime);
            // The camera's licence child keeps its sdn 4 through the save.
            Assert.Equal(4, stored.Nested[0].Nested.Single().Nested.Single().Sdn);

            // Reloads from the last save, so the edited port 9000 is expected, not the original
            // 8085.
            model.LoadLastSavedData();
            Assert.Equal(9000, ((DvrModel)model.DriverInstanceList.Single().NestedDeviceList.First()).Port);

            // Disposing the model sends exactly one message to the driver, and it is a Restart.
            model.Dispose();
            Assert.Equal(GuiMessageType.Restart, driver.Sent.Single().Type);
        }

        [Fact]
        public async Task ARecordTimeOutsideTheChoicesIsReplacedByTheOnePicked()
        {
            var driver = DriverWithRecorder();
            var model = new ConfigModel(driver);
            // The stored 2 minutes is not one of the DurationRecordTime choices, so the view model
            // shows no selection.
            var camera = (CameraViewModel)(await LoadTree(model)).NestedDeviceList.First().NestedDeviceList.Single();
            Assert.Null(camera.ArchiveRecordTime);

            // Picking index 5 saves as 300 seconds.
            camera.ArchiveRecordTime = CameraViewModel.DurationRecordTime[5];
            await model.SaveDataAsync(CancellationToken.None);

            Assert.Equal(300, JsonConvert.DeserializeObject<ConfigInfoModel>(driver.ConfigJson).DriverInfoModels[0].Nested[0].Nested[0].ArchiveRecordTime);
        }

        [Fact]
        public async Task CamerasWithoutAnalyticLicenceGetOneOnce()
        {
            var driver = DriverWithRecorder();
            var config = JsonConvert.DeserializeObject<ConfigInfoModel>(driver.ConfigJson);
            // With its licence list removed, the camera needs an analytic licence.
            config.DriverInfoModels[0].Nested[0].Nested[0].Nested = null;
            driver.ConfigJson = JsonConvert.SerializeObject(config);
            var model = new ConfigModel(driver);
            await model.LoadDataAsync(CancellationToken.None);
            var bare = (CameraModel)model.DriverInstanceList.Single().NestedDeviceList.First().NestedDeviceList.Single();

            // The bare camera is reported once. After CreateAnalyticModels the list is empty, so a
            // second run adds nothing.
            Assert.Same(bare, (await model.GetAnalyticUpdateRequiredModels()).Single());
            await model.CreateAnalyticModels(new[] { bare });

            Assert.Empty(await model.GetAnalyticUpdateRequiredModels());
            Assert.Equal(InternalDevType.License, bare.AnalyticLicense.GetInternalDevType());
        }

        [Fact]
        public async Task RecorderAndItsCamerasAreAddedToTheTree()
        {
            // LoadTree needs exactly one driver instance even when the driver holds no devices.
            var driver = new FakeDriver();
            var model = new ConfigModel(driver);
            var root = await LoadTree(model);

            // Each added recorder takes the next number in its name. The first one defaults to
            // host 127.0.0.1.
            root.AddNestedDeviceCommand.Execute(null);
            root.AddNestedDeviceCommand.Execute(null);
            Assert.Equal(new[] { "Видеорегистратор 1", "Видеорегистратор 2" }, root.NestedDeviceList.Select(x => x.Name));
            var dvr = (DvrViewModel)root.NestedDeviceList[0];
            Assert.Equal("127.0.0.1", dvr.Host);

            // the list a recorder check fills in (the check itself needs WPF's dispatcher)
            dvr.CamsAvailable = AvailableCameraViewModel.Create(new[] { new GuiCamInfo("Вход", 0), new GuiCamInfo("", 2) });
            // An unnamed camera on input 2 is shown as "Камера 3", which is its input plus one.
            Assert.Equal(new[] { "Вход", "Камера 3" }, dvr.CamsAvailable.Select(x => x.Name));

            dvr.AddAvailableCamsCommand.Execute(dvr.CamsAvailable.ToList());
            // A manually added camera gets the free input 1 between the used 0 and 2.
            dvr.AddNestedDeviceCommand.Execute(null);
            // Cameras that were added are taken out of the available list.
            Assert.Empty(dvr.CamsAvailable);
            var cameras = dvr.NestedDeviceList.Cast<CameraViewModel>();
            Assert.Equal(new[] { "Вход 0", "Камера 3 2", "Камера 1 1" }, cameras.Select(x => $"{x.Name} {x.Input}"));

            await model.SaveDataAsync(CancellationToken.None);
            var stored = JsonConvert.DeserializeObject<ConfigInfoModel>(driver.ConfigJson).DriverInfoModels.Single().Nested;
            // Two recorders are saved, and every camera is saved with exactly one nested licence
            // entry.
            Assert.Equal(2, stored.Count);
            Assert.Equal(new[] { 0, 2, 1 }, stored[0].Nested.Select(x => x.Input));
            Assert.All(stored[0].Nested, x => Assert.Single(x.Nested));
        }

        [Fact]
        public async Task RecognitionServerIsAddedAndChecked()
        {
            var driver = new FakeDriver();
            var root = await LoadTree(new ConfigModel(driver));
            // Without this selection a recorder would be added. The recognition server type has to
            // be picked explicitly.
            root.SelectedNestedDeviceType = root.NestedDeviceTypeList.Single(x => x.Type == InternalDevType.RecognizeServer);
            root.AddNestedDeviceCommand.Execute(null);
            var server = (RecognizeServerViewModel)root.NestedDeviceList.Single();
            Assert.Equal("Сервер распознавания 1 127.0.0.2 35555", $"{server.Name} {server.Host} {server.Port}");

            // With no RecognizeServer set on the fake, the connection fails. State changes
            // asynchronously, so Until polls for it.
            server.ConnectServerCommand.Execute(null);
            await FakeDriver.Until(() => server.State == RegistratorState.ConnectionError);

            driver.RecognizeServer = new RecognizeServerInfo { Connected = true };
            server.CheckServerConnectedCommand.Execute(null);
            await FakeDriver.Until(() => server.State == RegistratorState.Connected);

            server.DisconnectServerCommand.Execute(null);
            // Disconnecting sets ConntectWaiting synchronously, with no wait needed.
            Assert.Equal(RegistratorState.ConntectWaiting, server.State);
        }

        [Fact]
        public async Task EditedValuesAreValidated()
        {
            var root = await LoadTree(new ConfigModel(DriverWithRecorder()));
            var dvr = (DvrViewModel)root.NestedDeviceList.First();
            root.AddNestedDeviceCommand.Execute(null);
            var other = (DvrViewModel)root.NestedDeviceList.Last();

            // Port is edited as text. Empty and out-of-range values each give one message, and
            // connecting is disabled while errors remain.
            dvr.Port = "";
            Assert.Equal(new[] { "Значение поля не должно быть пустым" }, Errors(dvr, "Port"));
            Assert.False(dvr.ConnectDvrCommand.CanExecute(null));
            dvr.Port = "70000";
            Assert.Equal(new[] { "Значение поля должно быть в диапазоне от 1 до 65535" }, Errors(dvr, "Port"));
            dvr.Port = "8085";
            Assert.False(dvr.HasErrors);
            Assert.True(dvr.ConnectDvrCommand.CanExecute(null));

            // Host must be a valid IP address (a part of 300 is out of range) and unused by other
            // recorders. The message names the recorder that already uses it.
            other.Host = "127.0.0.300";
            Assert.Equal(new[] { "Недопустимый IP-адрес" }, Errors(other, "Host"));
            other.Host = dvr.Host;
            Assert.Equal(new[] { "Указанный адрес уже использует Видеорегистратор 1" }, Errors(other, "Host"));

            dvr.AddNestedDeviceCommand.Execute(null);
            var camera = (CameraViewModel)dvr.NestedDeviceList.Last();
            // The input must be unique among the cameras of the same recorder.
            camera.Input = "0";
            Assert.Equal(new[] { "Видеовход уже использует Вход" }, Errors(camera, "Input"));
            camera.CompressImageQuality = "0";
            Assert.Equal(new[] { "Значение поля должно быть в диапазоне от 1 до 100" }, Errors(camera, "CompressImageQuality"));

            // The errors on the children above do not make the root report errors. Its own screen
            // settings do.
            Assert.False(root.HasErrors);
            root.ScreenSettings.AutoArrangeWidth = "10";
            Assert.True(root.HasErrors);
        }
    }
}
