/*
 * Holds the device configuration in two lists: a working list that the GUI edits, and a list
 * rebuilt from what the server returned on the last save. Loading and saving call the proxy SDK on
 * a thread-pool task and turn each driver record into a device model through the factory. The
 * analytic helpers find cameras in the working tree that lack an analytic license and add one to
 * each. Dispose sends a restart message through the SDK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IntellectModels;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.Models
{
    public class ConfigModel : IDisposable
    {
        List<DeviceModel> _workDeviceList;
        List<DeviceModel> _savedDeviceList;
        IClientProxySdk _proxySdk;
            

        public ConfigModel(IClientProxySdk proxySdk)
        {
            _proxySdk = proxySdk;
        }

        public async Task LoadDataAsync(CancellationToken token)
        {
            // GetConfig runs off the calling thread, and the token is checked again after it
            // returns, so a cancelled load never replaces the working list.
            var configModel = await Task.Run(() => _proxySdk.GetConfig(token, false), token);
            token.ThrowIfCancellationRequested();
            _workDeviceList = new List<DeviceModel>(configModel.DriverInfoModels.Count);
            foreach (var driverInfoModel in configModel.DriverInfoModels)
            {
                _workDeviceList.Add(DeviceModelFactory.Create(driverInfoModel, _proxySdk));
            }
        }

        public void LoadLastSavedData()
        {
            // The working list is replaced by a copy of the saved list, and it is null if
            // nothing has been saved yet.
            _workDeviceList = _savedDeviceList?
                .Select(x => DeviceModelFactory.Create((DriverInfoModel)DeviceInfoFactory.Create(x), _proxySdk))
                .ToList();
        }

        public async Task SaveDataAsync(CancellationToken token)
        {
            // The working models are converted to info records before the task starts, so the
            // snapshot is taken on the caller's thread.
            var infoList =
                _workDeviceList.Select(x => (DriverInfoModel)DeviceInfoFactory.Create(x))
                             .ToList();

            var infoModel = await Task.Run(() =>
            {
                token.ThrowIfCancellationRequested();
                return _proxySdk.SaveConfig(new ConfigInfoModel { DriverInfoModels = infoList }, token);
            }
            , token);

            // The saved list is built from the records returned by SaveConfig rather than from the
            // working list, so the two lists hold separate model objects.
            _savedDeviceList = new List<DeviceModel>(infoModel.DriverInfoModels.Count);
            foreach (var driverInfoModel in infoModel.DriverInfoModels)
            {
                _savedDeviceList.Add(DeviceModelFactory.Create(driverInfoModel, _proxySdk));
            }
        }

        public async Task<ConfigInfoModel> GetInfoModel(CancellationToken token)
        {
            return await Task.Run(() => _proxySdk.GetConfig(token, true), token);
        }

        /// <summary>
        /// Exposes the working list itself, so callers see the models that the other methods
        /// replace or edit; it is null before the first load.
        /// </summary>
        public IEnumerable<DeviceModel> DriverInstanceList => _workDeviceList;

        public async Task<List<CameraModel>> GetAnalyticUpdateRequiredModels()
        {
            return await Task.Run(() =>
            {
                var updateModels = new List<CameraModel>();
                GetAnalyticUpdateRequiredModels(updateModels, _workDeviceList);
                return updateModels;
            });
        }

        public async Task CreateAnalyticModels(IEnumerable<CameraModel> models)
        {
            await Task.Run(() =>
            {
                foreach (var camera in models)
                {
                    camera.AddAnalyticLicense();
                }
            });
        }

        private void GetAnalyticUpdateRequiredModels(List<CameraModel> updateModels,
            IEnumerable<DeviceModel> workModelsList)
        {
            if (workModelsList == null)
                return;

            foreach (var deviceModel in workModelsList)
            {
                // A camera without a license is collected and its nested devices are not visited;
                // other devices, including licensed cameras, are searched recursively. Example: a
                // driver holding camera A (licensed) and camera B (unlicensed) yields only B.
                if (deviceModel is CameraModel && ((CameraModel)deviceModel).AnalyticLicense == null)
                    updateModels.Add((CameraModel)deviceModel);
                else
                    GetAnalyticUpdateRequiredModels(updateModels, deviceModel.NestedDeviceList);
            }
        }

        public void Dispose()
        {
            try
            {
                var sdk = _proxySdk;
                // The field is cleared before the message is sent, so the SDK reference is dropped
                // even if SendMessage throws.
                _proxySdk = null;

                sdk.SendMessage(new Message { Type = GuiMessageType.Restart });
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message+"\n"+ex.StackTrace+"\n"+ex.InnerException, LoggerMsgLevel.Release);
            }
        }
    }
}
