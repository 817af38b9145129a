/*
 * Connects to a plate-recognition server over TCP and turns its XML plate events into analytic
 * messages on matching cameras. Initialize starts a checker thread that, every 5 s, either
 * connects and sets Work or pings the existing connection. A successful connect starts a second
 * thread that reads event lines from the same TcpClient. Both threads share _tcpClient and State,
 * and each is stopped by cancelling its token source and joining the thread. Each complete
 * CAR_PLATE block is matched to a camera of the active registrator with the same host.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Intellect.Common;
using IntellectMessages.Messages;
using Intellect.Messages;
using Intellect.Models;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using IntellectModels;

namespace Intellect.Client
{
    public class RecognizeServer : Device, IServer
    {
        private TcpClient _tcpClient;
        private CancellationTokenSource _connectTcs;
        private Thread _checkThread;

        private CancellationTokenSource _serverEventsTcs;
        private Thread _serverEventsThread;
        
        /// <summary>
        /// Starts as Pause; the State setter sends a message only when this value changes.
        /// </summary>
        private RegistratorState _state = RegistratorState.Pause;

        public RecognizeServer(DeviceModel model, Device parent, IntDrvClass root) : base(model, parent, root)
        {
            // The model must be a RecognizeServerModel; any other type makes the as-cast yield
            // null, and the constructor throws.
            Host = (model as RecognizeServerModel).Host;
            Port = (model as RecognizeServerModel).Port;
        }

        public string Host { get; }

        public int Port { get; }

        public override void Initialize()
        {
            try
            {
                base.Initialize();
                // An inactive device never starts the checker thread; any exception during
                // start-up is swallowed.
                if (!IsActive) return;
                
                StartCommunication();
            }
            catch (Exception) {}
        }

        public override void DoDone()
        {
            base.DoDone();
            
            // The checker thread is stopped first so it cannot reconnect during teardown.
            // Disconnect(true) then stops the event thread, and setting Pause again sends no
            // second message.
            StopCommunication();
            if (!IsActive) return;
            if (State != RegistratorState.Pause) State = RegistratorState.Pause;
            Disconnect(true);
        }
        
        private void StartCommunication()
        {
            // A non-null token source means the checker is already running, so a second call does
            // nothing.
            if (_connectTcs != null) return;
            _checkThread = new Thread(CheckConnectRoutine) { Name = "IntellectCheckRecognizeServer" };
            _checkThread.SetApartmentState(ApartmentState.MTA);
            _connectTcs = new CancellationTokenSource();
            _checkThread.Start(_connectTcs.Token);
        }

        private void StopCommunication()
        {
            if (_connectTcs == null) return;
            // The fields are cleared before cancelling so a repeat call returns early. Join waits
            // until the thread has left its loop and disposed the client, and only then is the
            // source disposed.
            var tcs = _connectTcs;
            var th = _checkThread; 
            _checkThread = null;
            _connectTcs = null;
            tcs.Cancel();
            th.Join();
            tcs.Dispose();
         }

        private void CheckConnection()
        {
            try
            {
                // A ping that writes at least one byte counts as alive. A null client or any send
                // error marks the server Disconnected, so the next pass of the checker tries to
                // reconnect.
                if (_tcpClient != null && _tcpClient.Client.Send(Encoding.Default.GetBytes("ping")) > 0) return;
            }
            catch (Exception) {}
            Disconnect(false);
            State = RegistratorState.Disconnected;
        }

        private void DisposeClient()
        {
            var client = _tcpClient;
            _tcpClient = null;
            client?.Dispose();
        }

        private bool ConnectClient()
        {
            // Any previous client is disposed first. On failure the partly built client is
            // disposed and _tcpClient stays null.
            DisposeClient();

            TcpClient tc = null;
            try
            {
                var client = tc = new TcpClient();
                client.Connect(Host, Port);
                _tcpClient = tc;
                return true;
            }
            catch (Exception) { tc?.Dispose(); }

            return false;
        }

        public void Disconnect(bool fireEvent)
        {
            StopServerEvents();
            // With fireEvent false the caller sets its own state, such as Unavaliable or
            // Disconnected.
            if (fireEvent) State = RegistratorState.Pause;
        }

        private void CheckConnectRoutine(object state)
        {
            try
            {
                var ct = (CancellationToken)state;
                while (!ct.IsCancellationRequested)
                {
                    try
                    {
                        // Becoming inactive stops event reading and ends the loop.
                        if (!IsActive)
                        {
                            Disconnect(false);
                            break;
                        }

                        if (State != RegistratorState.Work)
                        {
                            // Unavaliable is set once per outage; later failed attempts skip both
                            // the state change and Disconnect.
                            if (ConnectClient())
                            {
                                State = RegistratorState.Work;
                                // The event thread gets a token linked to this loop's, so
                                // cancelling the checker also stops the event thread.
                                StartServerEvents(ct);
                            }
                            else if (State != RegistratorState.Unavaliable)
                            {
                                State = RegistratorState.Unavaliable;
                                Disconnect(false);
                            }
                        }
                        else if (State == RegistratorState.Work)
                            CheckConnection();

                        ct.ThrowIfCancellationRequested();
                        // A 5 s pause between passes, cut short by cancellation, which leaves the
                        // loop through the OperationCanceledException handler.
                        Task.Delay(5000, ct).Wait(ct);
                    }
                    catch (OperationCanceledException) { break; }
                    catch (Exception ex)
                    {
                        if (Messenger.EnabledDebugConsole)
                            Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException, ESProm.Addons.NDebug.Common.NDebugColor.Red);
                    }
                }
                // The client is disposed only after the loop ends, whether through cancellation or
                // deactivation.
                DisposeClient();
            }
            catch (Exception ex)
            {
                if (Messenger.EnabledDebugConsole)
                    Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException, ESProm.Addons.NDebug.Common.NDebugColor.Red);
            }
        }

        private void ProcessEventsData(string data, CancellationToken token)
        {
            IntellectAnalyticType eventType = IntellectAnalyticType.VehicleNone;
            try
            {
                token.ThrowIfCancellationRequested();
                
                // Parsing starts at the XML declaration. Data without "<?" makes Substring throw,
                // and that is logged below like any other parse error.
                var document = XmlHelper.DeserializeObject<CarPlate>(data.Substring(data.IndexOf("<?", StringComparison.Ordinal)));
                // The camera is looked up on the first active registrator whose host name equals
                // this server's host, compared ordinally.
                var registrator = DriverDev.NestedDeviceList?.Where(x => x is Registrator).Cast<Registrator>().Where(x => x.IsActive && string.CompareOrdinal(Host, x.HostName) == 0).FirstOrDefault();
                var cam = registrator?.GetUsedCam(document.Camid);
                if (cam == null)
                    return;
                
                // Direction is compared case-insensitively: in gives VehicleEntry, out gives
                // VehicleOut, and anything else gives VehicleNone.
                if (string.Compare(document.Direction, "in", StringComparison.OrdinalIgnoreCase) == 0)
                    eventType = IntellectAnalyticType.VehicleEntry;
                else if (string.Compare(document.Direction, "out", StringComparison.OrdinalIgnoreCase) == 0)
                    eventType = IntellectAnalyticType.VehicleOut;
                else
                    eventType = IntellectAnalyticType.VehicleNone;
                
                // The plate text is sent as the message data and the parsed image as the event
                // frame.
                if (cam.AnalyticEnabled)
                    cam.SendBastionAnalyticMsg(eventType, document.Time, document.Plate, document.Image);
            }
            catch (OperationCanceledException) {}
            catch (Exception ex)
            {
                if (Messenger.EnabledDebugConsole)
                    Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException + "\n Cообщение:-" + data, ESProm.Addons.NDebug.Common.NDebugColor.Red);
            }
        }
        
        private void CheckEvents(CancellationToken token)
        {
            if (_tcpClient == null) return;
            try
            {
                var stream = _tcpClient.GetStream();
                // leaveOpen is true so disposing the reader keeps the network stream usable for
                // the next call.
                using (var sReader = new StreamReader(stream, Encoding.UTF8, false, 1024, true))
                {
                    var sb = new StringBuilder();

                    while (!token.IsCancellationRequested)
                    {
                        // Waits for the next line; the token lets the wait end when the event
                        // thread is stopped.
                        var data = sReader.ReadLineAsync().WithCancellation(token).Result;
                        // A closed stream throws here, the catch-all below ends the call quietly,
                        // and the routine calls again after 1 s.
                        if (data == null && sReader.EndOfStream)
                            throw new EndOfStreamException("Завершен поток событий от сервера " + Host);
                        if (string.IsNullOrEmpty(data)) return; // чтение закончено
                        // Lines from an opening <CAR_PLATE to a closing </CAR_PLATE> are joined
                        // without separators, and a new opening tag discards any partial block.
                        // Example: three lines, the opening tag, a plate line and the closing tag,
                        // reach ProcessEventsData as one string when the third arrives.
                        if (Regex.IsMatch(data, "<CAR_PLATE"))
                            sb.Clear();
                        sb.Append(data);
                        if (Regex.IsMatch(data, "</CAR_PLATE>"))
                            ProcessEventsData(sb.ToString(), token);
                    }
                }
            }
            catch (OperationCanceledException) {}
            catch (Exception) {}
        }

        private void StartServerEvents(CancellationToken token)
        {
            // Only one event thread runs at a time; StopServerEvents clears the field so a new one
            // can start.
            if (_serverEventsTcs != null) return;
            _serverEventsTcs = CancellationTokenSource.CreateLinkedTokenSource(token);
            
            _serverEventsThread = new Thread(CheckEventsRoutine) {Name = "IntellectRecognizeCheckEvents"};
            _serverEventsThread.SetApartmentState(ApartmentState.MTA);
            _serverEventsThread.Start(_serverEventsTcs.Token);
        }

        private void StopServerEvents()
        {
            if (_serverEventsTcs == null) return;
            var tcs = _serverEventsTcs;
            var th = _serverEventsThread;
            _serverEventsThread = null;
            _serverEventsTcs = null;
            tcs?.Cancel();
            th?.Join();
            tcs?.Dispose();
        }

        private void CheckEventsRoutine(object state)
        {
            var ct = (CancellationToken)state;
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    CheckEvents(ct);
                    ct.ThrowIfCancellationRequested();
                    // After CheckEvents returns, reading restarts after 1 s until cancelled.
                    Task.Delay(TimeSpan.FromSeconds(1), ct).Wait(ct);
                }
                catch (OperationCanceledException) { break; }
                catch (Exception ex)
                {
                    if (Messenger.EnabledDebugConsole)
                        Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException, ESProm.Addons.NDebug.Common.NDebugColor.Red);
                }
            }
        }

        public RegistratorState State
        {
            get => _state;
            set
            {
                // SetDeviceState runs on every assignment, even an unchanged one, while the
                // message is sent only on a change.
                SetDeviceState(value);
                if (_state == value) return;
                _state = value;
                SendBastionStateMsg(_state, DateTime.Now);
            }
        }

        public DriverDevice DriverDev => (DriverDevice)Parent;

        /// <summary>
        /// Проверка доступности сервера
        /// </summary>
        /// <param name="ip">Ip-адрес сервера</param>
        /// <param name="port">Порт сервера распознавания</param>
        /// <returns>Признак доступности сервера</returns>
        public static bool CheckServer(string ip, int port)
        {
            // Takes a literal IP address: a host name makes Parse throw, and the method returns
            // false. The client is disposed in every case.
            var client = new TcpClient();
            try
            {
                client.Connect(System.Net.IPAddress.Parse(ip), port);
                return client.Connected;
            }
            catch (Exception) {} finally { client.Dispose(); }
            return false;
        }
    }
}
