using System.Threading;
using IntellectGuiHost.Config.Models;
using IntellectModels;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config
{
    /// <summary>
    /// Requests the settings and PTZ windows send to the driver.
    /// </summary>
    public interface IClientProxySdk
    {
        /// <summary>
        /// Calls taking a token let the caller abandon the wait for the driver's reply; SendMessage
        /// and the PTZ calls take none.
        /// </summary>
        DvrConnectionInfo GetRegistratorInfo(DvrModel dvrModel, CancellationToken token = default);
        ConfigInfoModel GetConfig(CancellationToken token, bool local);
        ConfigInfoModel SaveConfig(ConfigInfoModel model, CancellationToken token);
        void SendMessage(Message msg);
        bool PtzExecuteCommand(PtzCommand cmd, int speed, GuiCamInfo camera);
        bool PtzCallPreset(int preset, GuiCamInfo camera);
        RecognizeServerInfo GetRecognizeSererInfo(string ip, int port, CancellationToken token = default);
    }
}
