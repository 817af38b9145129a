/*
 * Routes messages between the client and its drivers over two transports: MSMQ queues through the
 * shared MessageProcess, and named pipes through a PipeHost. Init records each driver's transport
 * in a map from driver type to transport, and when running as driver host it takes only drivers
 * that support that mode. Sends then pick their sender from that map. Incoming messages from
 * either transport reach one handler, which passes them to every subscriber asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages;
using Universal.Common.Messages.Commands;
using UniversalClient.Messages.MessageProcess;
using UniversalClient.Messages.Pipes;

namespace UniversalClient.Implements
{
    public class Messager : IUCmessager
    {
        private readonly Dispatcher _dispatcher;
        private readonly ILogger _logger;

        public Messager(Dispatcher dispatcher, ILogger logger)
        {
            _dispatcher = dispatcher;
            _logger = logger;
        }

        /// <summary>
        /// Guards _msgId so that concurrent callers get distinct ids.
        /// </summary>
        private readonly object _lockObj = new object();

#region Fields

        #region Private
        private uint _msgId;

        #endregion

        #endregion

        private PipeHost _pipeHost;

        #region Implementation of IUCmessager

        /// <summary>
        /// Ids start at 1; when the counter reaches uint.MaxValue it resets to 1, so the next id
        /// handed out is 2.
        /// </summary>
        public uint NextMsgId
        {
            get
            {
                lock (_lockObj)
                {
                    if (_msgId == uint.MaxValue)
                        _msgId = 1;
                    return ++_msgId;
                }
            }
        }

        public void Init(bool isDriverHost, IEnumerable<IDriverEntity> driversEntities)
        {
            // The list is built once, so both transport setups filter the same drivers.
            var driversEntities1 = driversEntities.ToList();

            InitMsmq(isDriverHost, driversEntities1);
            InitPipes(isDriverHost, driversEntities1);
        }

        private void InitPipes(bool isDriverHost, List<IDriverEntity> driversEntities)
        {
            var pDrivers = driversEntities.Where(x => x.Transport == TransportType.Pipe
                                                      && (!isDriverHost || x.SupportDriverHost)).ToList();
            // With no pipe drivers, no PipeHost is created and the shutdown watcher below never
            // starts.
            if (pDrivers?.Count < 1)
                return;
            foreach (var driver in pDrivers)
            {
                _transportTypes.Add(driver.Driver, driver.Transport);
            }
            _pipeHost = new PipeHost(isDriverHost, _logger);

            _pipeHost.InputMessageEvent += Instance_InputMessageEvent;

            // Run blocks on a pool thread for as long as the pipe server runs; once it returns,
            // the application exit is posted to the UI dispatcher.
            Task.Run(() =>
            {
                _pipeHost.Run();

                //закрытие приложения по окончанию работы сервера
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    Logger.WriteEntry("Штатное завершение работы драйвера!\n Количество подключений = 0");
                    App.ExitDriver();
                }));

            });

        }

        /// <summary>
        /// Both transport setups fill this map; a driver type missing from it gets no sender.
        /// </summary>
        private Dictionary<DriverType, TransportType> _transportTypes = new Dictionary<DriverType, TransportType>();

        

        private void InitMsmq(bool isDriverHost, List<IDriverEntity> driversEntities)
        {
            try
            {
                var msmqDrivers = driversEntities.Where(x => x.Transport == TransportType.Msmq
                                                             && (!isDriverHost || x.SupportDriverHost));
                var driverQueues = new List<DriverQueue>();
                foreach (var driver in msmqDrivers)
                {
                    try
                    {
                        // A duplicate driver type throws here; the catch logs it and the loop goes
                        // on with the next driver.
                        _transportTypes.Add(driver.Driver, driver.Transport);
                        driverQueues.Add(new DriverQueue(driver.Driver, driver.GetTransportName(isDriverHost)));
                    }
                    catch (Exception e)
                    {
                        Logger.WriteEntry(e.Message + e.StackTrace + e.InnerException);
                    }
                }

                // As driver host the queue path is fixed; otherwise the input queue comes from the
                // InputQueue app setting.
                if (isDriverHost)
                    MessageProcess.Instance.InitToDvrHost(".\\private$\\driverhost_common_output", driverQueues.ToArray());
                else
                    MessageProcess.Instance.Init(ConfigurationManager.AppSettings["InputQueue"], driverQueues.ToArray());

                MessageProcess.Instance.InputMessageEvent += Instance_InputMessageEvent;
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + e.StackTrace + e.InnerException);
            }
        }

        private IMessageSender GetSender(DriverType type)
        {
            // Pipe drivers get the PipeHost, any other registered transport gets
            // MessageProcess.Instance and unknown types get null, which the send methods turn into
            // a silent drop.
            return !_transportTypes.TryGetValue(type, out var transportType) 
                ? null 
                : (transportType != TransportType.Pipe ? (IMessageSender)MessageProcess.Instance : _pipeHost);
        }

        public event InputMessageDelegate InputMessageEvent;

        private void Instance_InputMessageEvent(InputMessage inputmessage)
        {
            if (InputMessageEvent != null)
            {
                // Each handler starts separately through BeginInvoke, so the transport's thread
                // does not wait for handlers and a slow handler does not delay the others.
                InputMessageEvent.GetInvocationList().ToList().ForEach(x => ((InputMessageDelegate)x).BeginInvoke(inputmessage, null, null));
            }
        }

        public void SendMessage(OutputMessage message, DriverType driverType)
        {
            GetSender(driverType)?.SendMessage(message, driverType);
        }

        public void SendCommand(OutputCommandBase command, Guid guid, uint id, DriverType driverType)
        {
            GetSender(driverType)?.SendMessage(new OutputMessage(NextMsgId, guid, id, 
                command), driverType);
        }

        public void SendCommand(OutputCommandBase command, DriverType driverType)
        {
            var id = NextMsgId;
            // The same new id serves as both the message id and the id argument, alongside a fresh
            // Guid.
            GetSender(driverType)?.SendMessage(new OutputMessage(id, Guid.NewGuid(), id, command), 
                driverType);
        }

        #endregion

        public void Dispose()
        {
            // The field is cleared before disposing, so later sends to pipe drivers find no
            // sender.
            if (_pipeHost == null) return;
            var p = _pipeHost;
            _pipeHost = null;
            p.InputMessageEvent -= Instance_InputMessageEvent;
            p.Dispose();
        }
    }
}
