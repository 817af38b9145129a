using System;
using System.Diagnostics;
using System.IO;
using Intellect.Common;
using Intellect.Transport;
using IntellectModels;
using Newtonsoft.Json;

namespace Intellect.Gui
{
    /// <summary>
    /// The driver's end of IntellectGuiHost's pipe: each DataPackage goes as JSON in the pipe framing.
    /// The GUI program beside the driver is started when it is not running.
    /// </summary>
    public class GuiHostProxy
    {
        private const string GuiProcessName = "IntellectGuiHost";
        private readonly PipeHostProxy _pipe = new PipeHostProxy(CommonConst.IntellectGuiPipeName);

        public event EventHandler<DataPackage> OnMsg;
        public event EventHandler OnHostClosed;

        public GuiHostProxy()
        {
            _pipe.OnMsg += (sender, msg) => OnMsg?.Invoke(this, JsonConvert.DeserializeObject<DataPackage>(msg));
            _pipe.OnHostClosed += (sender, e) => OnHostClosed?.Invoke(this, e);
        }

        public bool ConnectToHost()
        {
            var path = Path.Combine(DriverConst.ClientDir, GuiProcessName + ".exe");
            if (!_pipe.IsHostConnected && Process.GetProcessesByName(GuiProcessName).Length == 0 && File.Exists(path))
                Process.Start(new ProcessStartInfo(path) { WorkingDirectory = DriverConst.ClientDir });
            return _pipe.ConnectToHost();
        }

        public bool SendMsg(DataPackage pack)
        {
            return ConnectToHost() && _pipe.SendMsg(JsonConvert.SerializeObject(pack));
        }

        public void DisconnectFromHost(bool fireEvent)
        {
            _pipe.DisconnectFromHost(fireEvent);
        }
    }
}
