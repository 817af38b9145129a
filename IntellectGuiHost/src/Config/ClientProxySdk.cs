/*
 * Turns configuration and PTZ requests into Message objects whose Data is JSON, sends them
 * synchronously through the shared Host and checks the reply. Every request-reply call goes
 * through GetDataRemote or GetRemoteMessage. These throw on an Error reply or a reply of a
 * different type, and otherwise return the reply or its deserialized Data. The registrator and
 * recognize-server queries catch those exceptions and return null, while the config and PTZ calls
 * let them reach the caller. SendMessage alone posts without waiting for a reply.
 */
using System;
using System.Threading;
using IntellectGuiHost.Config.Models;
using IntellectGuiHost.Transport;
using IntellectModels;
using IntellectModels.ConfigModels;
using Newtonsoft.Json;
using Message = IntellectModels.Message;

namespace IntellectGuiHost.Config
{
    internal class ClientProxySdk : IClientProxySdk
    {
        private Host _host;
        /// <summary>
        /// Wait passed to Host.SendMessage for ordinary requests; saving the configuration uses
        /// SAVE_WAIT_TIME, three times as long (900000 against 300000).
        /// </summary>
        private const int WAIT_TIME = 300000;
        private const int SAVE_WAIT_TIME = 900000;

        public ClientProxySdk(Host host)
        {
            _host = host;
        }

        public DvrConnectionInfo GetRegistratorInfo(DvrModel dvrModel, CancellationToken token)
        {
            try
            {
                var info = new RegistratorInfo
                {
                    Name = dvrModel.Name,
                    HostName = dvrModel.Host,
                    Port = dvrModel.Port,
                    Login = dvrModel.Login,
                    Password = dvrModel.Password,
                    IsActive = dvrModel.IsActive
                };

                var msg = new Message
                {
                    Type = GuiMessageType.GetRegistratorInfo,
                    Data = JsonConvert.SerializeObject(info)
                };

                // Any failure here, including an error or mismatched reply, is caught below:
                // cancellation returns null without logging, and anything else is logged at Debug
                // level before returning null.
                var receiveInfo = GetDataRemote<RegistratorInfo>(msg, GuiMessageType.GetRegistratorInfo, token, WAIT_TIME);

                // A null camera list in the reply becomes an empty sequence, so callers can
                // enumerate CamsInfo without a null check.
                return new DvrConnectionInfo
                {
                    State = receiveInfo.State,
                    Connected = receiveInfo.Connected,
                    CamsInfo = receiveInfo.AvailableCams ?? System.Linq.Enumerable.Empty<GuiCamInfo>()
                };
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + e.StackTrace + e.InnerException, LoggerMsgLevel.Debug);
            }

            return null;
        }

        public ConfigInfoModel GetConfig(CancellationToken token, bool local)
        {
            // The request carries the local flag in Result rather than in Data.
            var msg = new Message
            {
                Type = GuiMessageType.GetConfigInfo,
                Result = local
            };

            return GetDataRemote<ConfigInfoModel>(msg, GuiMessageType.GetConfigInfo, token, WAIT_TIME);
        }

        public ConfigInfoModel SaveConfig(ConfigInfoModel model, CancellationToken token)
        {
            var msg = new Message { Type = GuiMessageType.SetConfigInfo, Data = JsonConvert.SerializeObject(model) };
            return GetDataRemote<ConfigInfoModel>(msg, GuiMessageType.SetConfigInfo, token, SAVE_WAIT_TIME);
        }

        public void SendMessage(Message msg)
        {
            // The value returned by SendMessageAsync is discarded and not awaited, so no reply is
            // checked here.
            _host.SendMessageAsync(msg);
        }

        public bool PtzExecuteCommand(PtzCommand cmd, int speed, GuiCamInfo camera)
        {
            var msg = new Message
            {
                Type = GuiMessageType.PtzCommand,
                Data = JsonConvert.SerializeObject(new PtzCommandInfo { Speed = speed, Cmd = cmd, Sdn = camera.Sdn })
            };

            // Runs synchronously on the calling thread and returns the Result flag of the reply;
            // with CancellationToken.None the caller cannot cancel it.
            return GetRemoteMessage(msg, GuiMessageType.PtzCommand, CancellationToken.None, WAIT_TIME).Result;
        }

        public bool PtzCallPreset(int preset, GuiCamInfo camera)
        {
            var msg = new Message
            {
                Type = GuiMessageType.PtzPresetCommand,
                Data = JsonConvert.SerializeObject(new PtzPresetCommandInfo { Preset = preset, Sdn = camera.Sdn })
            };

            return GetRemoteMessage(msg, GuiMessageType.PtzPresetCommand, CancellationToken.None, WAIT_TIME).Result;
        }

        public void Dispose()
        {
            // With the host dropped, any later request fails on a null reference; the two query
            // methods catch that and return null.
            _host = null;
        }

        public RecognizeServerInfo GetRecognizeSererInfo(string ip, int port, CancellationToken token)
        {
            try
            {
                var servInfo = new RecognizeServerInfo { HostName = ip, Port = port };
                var msg = new Message
                {
                    Type = GuiMessageType.GetRecognizeServerInfo,
                    Data = JsonConvert.SerializeObject(servInfo)
                };

                return GetDataRemote<RecognizeServerInfo>(msg, GuiMessageType.GetRecognizeServerInfo, token, WAIT_TIME);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + e.StackTrace + e.InnerException, LoggerMsgLevel.Debug);
            }

            return null;
        }

        /// <summary>
        /// Shared reply check: an Error reply throws with the reply's Data appended, a reply of
        /// another type throws naming the sent type, and only a matching reply has its Data
        /// deserialized into T.
        /// </summary>
        private T GetDataRemote<T>(Message msg, GuiMessageType typeReceive, CancellationToken token, int waitTime = WAIT_TIME)
        {
            var result = _host.SendMessage(msg, waitTime, token);
            if (result.Type == GuiMessageType.Error)
                throw new Exception("Произошла ошибка " + result.Data);

            if (result.Type != typeReceive)
                throw new Exception($"Неверный тип сообщения {msg.Type}");

            return JsonConvert.DeserializeObject<T>(result.Data);
        }

        /// <summary>
        /// Same checks as GetDataRemote, but returns the whole reply so callers can read fields
        /// such as Result instead of deserializing Data.
        /// </summary>
        private Message GetRemoteMessage(Message msg, GuiMessageType typeReceive, CancellationToken token, int waitTime = WAIT_TIME)
        {
            var result = _host.SendMessage(msg, waitTime, token);
            if (result.Type == GuiMessageType.Error)
                throw new Exception("Произошла ошибка " + result.Data);

            if (result.Type != typeReceive)
                throw new Exception($"Неверный тип сообщения {msg.Type}");

            return result;
        }
    }
}
