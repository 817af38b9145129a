using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IntellectGuiHost.Config;
using IntellectGuiHost.Config.Models;
using IntellectModels;
using IntellectModels.ConfigModels;
using Newtonsoft.Json;

namespace IntellectGuiHost.Tests
{
    /// <summary>
    /// The driver's end of the GUI requests: keeps the configuration as JSON, as it crosses the
    /// pipe, and records what it is asked.
    /// </summary>
    internal class FakeDriver : IClientProxySdk
    {
        public string ConfigJson = JsonConvert.SerializeObject(new ConfigInfoModel
        {
            DriverInfoModels = new List<DriverInfoModel>
            {
                new DriverInfoModel { Name = "Intellect", Sdn = 1, Settings = new DriverSettings(), ScreenSettings = new PolyscreenSettings() }
            }
        });
        public RecognizeServerInfo RecognizeServer;
        public readonly List<Message> Sent = new List<Message>();
        public readonly List<string> Ptz = new List<string>();
        /// <summary>
        /// How long the driver takes to take a move other than a stop, in milliseconds.
        /// </summary>
        public int MoveTime;

        public ConfigInfoModel GetConfig(CancellationToken token, bool local) => JsonConvert.DeserializeObject<ConfigInfoModel>(ConfigJson);

        public ConfigInfoModel SaveConfig(ConfigInfoModel model, CancellationToken token)
        {
            ConfigJson = JsonConvert.SerializeObject(model);
            return GetConfig(token, false);
        }

        public DvrConnectionInfo GetRegistratorInfo(DvrModel dvrModel, CancellationToken token = default) => null;
        public RecognizeServerInfo GetRecognizeSererInfo(string ip, int port, CancellationToken token = default) => RecognizeServer;
        public void SendMessage(Message msg) => Sent.Add(msg);

        public bool PtzExecuteCommand(PtzCommand cmd, int speed, GuiCamInfo camera)
        {
            if (cmd != PtzCommand.PelcocStopMove) Thread.Sleep(MoveTime);
            lock (Ptz) Ptz.Add($"{cmd} {speed} {camera.Sdn}");
            return true;
        }

        public bool PtzCallPreset(int preset, GuiCamInfo camera)
        {
            lock (Ptz) Ptz.Add($"preset {preset} {camera.Sdn}");
            return true;
        }

        /// <summary>
        /// Waits for work the view models started without awaiting it.
        /// </summary>
        public static async Task Until(Func<bool> done)
        {
            for (var i = 0; i < 500 && !done(); i++)
                await Task.Delay(10);
            if (!done())
                throw new TimeoutException();
        }
    }
}
