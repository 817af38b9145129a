/*
 * Maps driver types to MSMQ queue paths and runs one process-wide message hub over them. The
 * single MessageProcess instance keeps two independent sets of queues, each made of one input
 * queue and a dictionary of output queues keyed by driver type: the client set is prepared by Init
 * and the driver-host set by InitToDvrHost. Each init creates any missing queues with permissions
 * for the localized everyone group, opens them, purges the input queue and starts an asynchronous
 * receive loop that passes each message body to the InputMessageEvent subscribers. SendMessage
 * writes to the host set once InitToDvrHost has completed, otherwise to the client set, and
 * Dispose releases the queues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Messaging;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages;

using MessageHelper = UniversalClient.Messages.Helpers.MessageHelper;
using System.Configuration;
using UniversalClient.Implements;
using System.Globalization;

namespace UniversalClient.Messages.MessageProcess
{
    /// <summary>
    /// Pairs a driver type with a queue path; the OutputQueue property holds that path whichever
    /// direction the queue is used in.
    /// </summary>
    public struct DriverQueue
    {
        public DriverType DriverType { get; set; }
        public string OutputQueue { get; set; }

        public DriverQueue(DriverType driverType, string ouputQueue)
        {
            DriverType = driverType;
            OutputQueue = ouputQueue;
        }
    }

    public static class MsmqDriverQueueList
    {
        /// <summary>
        /// Driver-host queues are fixed local private paths for four driver types; any other type
        /// throws NotImplementedException.
        /// </summary>
        public static DriverQueue GetInputQueueForHost(DriverType driverType)
        {
            switch (driverType)
            {
                case DriverType.Avigilon:
                    return new DriverQueue(DriverType.Avigilon, ".\\private$\\driverhost_avigilon_input");
                case DriverType.Domination:
                    return new DriverQueue(DriverType.Domination, ".\\private$\\driverhost_domination_input");
                case DriverType.GalvoRiaB:
                    return new DriverQueue(DriverType.GalvoRiaB, ".\\private$\\driverhost_vnb_input");
                case DriverType.GalvoRia:
                    return new DriverQueue(DriverType.GalvoRia, ".\\private$\\driverhost_vn_input");
                default:
                    throw new NotImplementedException($"Не определена очередь для драйвера {driverType}");
            }
        }

        /// <summary>
        /// Paths come from app settings; a missing key yields a DriverQueue with a null path.
        /// IntellectPultControl reads the key IntellectOutputQueue, and types with no case throw
        /// NotImplementedException.
        /// </summary>
        public static DriverQueue GetInputQueueForClient(DriverType driverType)
        {
            switch (driverType)
            {
                case DriverType.Avigilon:
                    return new DriverQueue(DriverType.Avigilon, ConfigurationManager.AppSettings["AvigilonOutputQueue"]);
                case DriverType.Domination:
                    return new DriverQueue(DriverType.Domination, ConfigurationManager.AppSettings["DominationOutputQueue"]);
                case DriverType.GalvoRiaB:
                    return new DriverQueue(DriverType.GalvoRiaB, ConfigurationManager.AppSettings["GalvoRiaBOutputQueue"]);
                case DriverType.GalvoRia:
                    return new DriverQueue(DriverType.GalvoRia, ConfigurationManager.AppSettings["GalvoRiaOutputQueue"]);
                case DriverType.AxxonNext:
                    return new DriverQueue(DriverType.AxxonNext, ConfigurationManager.AppSettings["AxxonNextOutputQueue"]);
                case DriverType.Trassir:
                    return new DriverQueue(DriverType.Trassir, ConfigurationManager.AppSettings["TrassirOutputQueue"]);
                case DriverType.IntellectPultControl:
                    return new DriverQueue(DriverType.IntellectPultControl, ConfigurationManager.AppSettings["IntellectOutputQueue"]);
                default:
                    throw new NotImplementedException($"Не определена очередь для драйвера {driverType}");
            }
        }

        /// <summary>
        /// Chooses the fixed host paths or the configured client paths by the isDriverHost flag.
        /// </summary>
        public static DriverQueue GetInputQueue(DriverType driverType, bool isDriverHost)
        {
            return isDriverHost ? GetInputQueueForHost(driverType) : GetInputQueueForClient(driverType);
        }
    }

    public class MessageProcess : IMessageSender, IDisposable
    {
        /// <summary>
        /// Created eagerly, and with the private constructor below this is the only instance, so
        /// the code's mix of m_Singleton fields and plain fields refers to the same object.
        /// </summary>
        private static readonly MessageProcess m_Singleton = new MessageProcess();
        private MessageQueue m_inputQueue;
        private MessageQueue m_inputDvrHostQueue;
        /// <summary>
        /// One queue per driver type; once a type is present, later entries for it are skipped.
        /// </summary>
        private Dictionary<DriverType, MessageQueue> m_outputQueues = new Dictionary<DriverType, MessageQueue>();
        private Dictionary<DriverType, MessageQueue> m_outputDvrHostQueues = new Dictionary<DriverType, MessageQueue>();

        /// <summary>
        /// Serializes SendMessage across threads so Send calls on the shared queue objects do not
        /// overlap.
        /// </summary>
        private object m_lockSender = new object();
        private bool m_bInit; // признак, что уже была иницализация
        /// <summary>
        /// Besides guarding InitToDvrHost, this flag makes SendMessage use the host queues instead
        /// of the client ones.
        /// </summary>
        private bool m_bDvrHostInit;
        /// <summary>
        /// Each subscriber is called asynchronously with an input message parsed from the queued
        /// string.
        /// </summary>
        internal event InputMessageDelegate InputMessageEvent;
        /// <summary>
        /// Account name passed to SetPermissions; it is set only for the en-US and ru-RU UI
        /// cultures, otherwise it keeps an earlier value or stays null.
        /// </summary>
        string group;
        private MessageProcess()
        {

        }

        public static MessageProcess Instance
        {
            get { return m_Singleton; }
        }

        /// <summary>
        /// m_bInit is set only after every step succeeds, so an exception thrown partway leaves it
        /// false and a later call runs the whole setup again.
        /// </summary>
        public void Init(string inputQueue, DriverQueue[] driversOutputQueue)
        {
            if (!m_bInit)
            {
                // SetPermissions takes an account name, and the built-in everyone group has a
                // localized name, so the installed UI culture selects it.
                CultureInfo ci = CultureInfo.InstalledUICulture;
                if (ci.Name == "en-US")
                {
                    group = "Everyone";
                }
                if (ci.Name == "ru-RU")
                {
                    group = "Все";
                }
                // The drivers, which may run under other accounts, only send to the input queue
                // and only receive from the output queues.
                if (!MessageQueue.Exists(inputQueue)) 
                {
                    // A permission failure is logged and setup continues with the queue created
                    // but without the extra rights.
                    m_inputQueue = MessageQueue.Create(inputQueue);
                    try
                    {
                        m_inputQueue.SetPermissions(group, MessageQueueAccessRights.GenericWrite, AccessControlEntryType.Allow);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteEntry(ex.Message + inputQueue + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, Level.Critical);
                    }
                }
                foreach (DriverQueue queue in driversOutputQueue)
                {
                    if (!MessageQueue.Exists(queue.OutputQueue)) 
                    {
                        // The queue is registered before SetPermissions, so it stays in the
                        // dictionary even if permissions fail; queues that already exist are not
                        // added here and are opened later by CreateSingletonOutputQueues.
                        lock (m_outputQueues)
                            if (!m_outputQueues.ContainsKey(queue.DriverType)) 
                            {
                                MessageQueue outputQueue = MessageQueue.Create(queue.OutputQueue);
                                m_outputQueues.Add(queue.DriverType, outputQueue);
                                try
                                {
                                    outputQueue.SetPermissions(group, MessageQueueAccessRights.GenericRead, AccessControlEntryType.Allow);
                                }
                                catch (Exception ex)
                                {
                                    Logger.WriteEntry(ex.Message + queue.OutputQueue + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, Level.Critical);
                                }
                            }
                    }
                }
                // Reopens the input queue by path, replacing any object returned by Create; the
                // String formatter lets Body be read as text in the receive handler.
                m_Singleton.m_inputQueue = new MessageQueue(inputQueue); 
                m_Singleton.m_inputQueue.Formatter = new XmlMessageFormatter(new Type[] { typeof(String) });

                CreateSingletonOutputQueues(driversOutputQueue);

                // Purge drops messages left from before startup, and the handler is attached
                // before BeginReceive so the first completion is not missed.
                m_Singleton.m_inputQueue.Purge();
                m_Singleton.m_inputQueue.ReceiveCompleted += new ReceiveCompletedEventHandler(m_Singleton.m_inputQueue_ReceiveCompleted);
                m_Singleton.m_inputQueue.BeginReceive();
                m_Singleton.m_bInit = true;
            }
        }

        /// <summary>
        /// Mirrors Init for the driver-host set, but Create and SetPermissions share one try, so a
        /// failed Create is logged too, and an output queue is registered only after Create
        /// succeeds.
        /// </summary>
        public void InitToDvrHost(string inputQueue, DriverQueue[] driversOutputQueue)
        {
            if (!m_bDvrHostInit)
            {
                CultureInfo ci = CultureInfo.InstalledUICulture;
                if (ci.Name == "en-US")
                {
                    group = "Everyone";
                }
                if (ci.Name == "ru-RU")
                {
                    group = "Все";
                }
                if (!MessageQueue.Exists(inputQueue))
                {
                    try
                    {
                        m_inputDvrHostQueue = MessageQueue.Create(inputQueue);
                        m_inputDvrHostQueue.SetPermissions(group, MessageQueueAccessRights.GenericWrite, AccessControlEntryType.Allow);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteEntry(ex.Message + inputQueue + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, Level.Critical);
                    }
                }
                foreach (DriverQueue queue in driversOutputQueue)
                {
                    if (!MessageQueue.Exists(queue.OutputQueue))
                    {
                        lock (m_outputDvrHostQueues)
                            if (!m_outputDvrHostQueues.ContainsKey(queue.DriverType))
                            {
                                try
                                {
                                    MessageQueue outputQueue = MessageQueue.Create(queue.OutputQueue);
                                    m_outputDvrHostQueues.Add(queue.DriverType, outputQueue);
                                    outputQueue.SetPermissions(group, MessageQueueAccessRights.GenericRead, AccessControlEntryType.Allow);
                                }
                                catch(Exception ex)
                                {
                                    Logger.WriteEntry(ex.Message + queue.OutputQueue + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, Level.Critical);
                                }
                            }
                    }
                }
                m_Singleton.m_inputDvrHostQueue = new MessageQueue(inputQueue);
                m_Singleton.m_inputDvrHostQueue.Formatter = new XmlMessageFormatter(new Type[] { typeof(String) });

                CreateSingletonOutputDvrHostQueues(driversOutputQueue);

                m_Singleton.m_inputDvrHostQueue.Purge();
                // Both input queues share one handler, which tells them apart by its sender
                // argument.
                m_Singleton.m_inputDvrHostQueue.ReceiveCompleted += new ReceiveCompletedEventHandler(m_Singleton.m_inputQueue_ReceiveCompleted);
                m_Singleton.m_inputDvrHostQueue.BeginReceive();
                m_Singleton.m_bDvrHostInit = true;
            }
        }

        /// <summary>
        /// Expects Init to have run, because m_inputQueue is disposed without a null check; the
        /// host queues are released only when InitToDvrHost completed.
        /// </summary>
        public void Dispose()
        {
            m_inputQueue.Dispose();
            lock (m_outputQueues)
            {
                foreach (var outputQueue in m_outputQueues.Values)
                {
                    outputQueue?.Dispose();
                }
            }

            if (m_bDvrHostInit)
            {
                m_inputDvrHostQueue.Dispose();
                lock (m_outputDvrHostQueues)
                {
                    foreach (var outputQueue in m_outputDvrHostQueues.Values)
                    {
                        outputQueue?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// метод, для создания исходящих очередей
        /// </summary>
        /// <param name="driversOutputQueue">драйвера для которых будут созданы исходящие очереди</param>
        private void CreateSingletonOutputQueues(DriverQueue[] driversOutputQueue)
        {
            // Opens a sending handle for each listed driver not yet registered. For example, with
            // Avigilon newly created in Init and Domination already existing, Avigilon keeps its
            // object from Create and only Domination is opened here.
            foreach (DriverQueue driverQueue in driversOutputQueue)
            {
                lock (m_outputQueues)
                {
                    if (!m_Singleton.m_outputQueues.ContainsKey(driverQueue.DriverType))
                    {
                        MessageQueue outputQueue = new MessageQueue(driverQueue.OutputQueue);
                        m_Singleton.m_outputQueues.Add(driverQueue.DriverType, outputQueue);
                    }
                }
            }
        }

        /// <summary>
        /// Host counterpart of CreateSingletonOutputQueues, filling m_outputDvrHostQueues in the
        /// same way.
        /// </summary>
        private void CreateSingletonOutputDvrHostQueues(DriverQueue[] driversOutputQueue)
        {
            foreach (DriverQueue driverQueue in driversOutputQueue)
            {
                lock (m_outputDvrHostQueues)
                {
                    if (!m_Singleton.m_outputDvrHostQueues.ContainsKey(driverQueue.DriverType))
                    {
                        MessageQueue outputQueue = new MessageQueue(driverQueue.OutputQueue);
                        m_Singleton.m_outputDvrHostQueues.Add(driverQueue.DriverType, outputQueue);
                    }
                }
            }
        }

        /// <summary>
        /// Completes one asynchronous receive and then starts the next one, so the loop goes on
        /// only as long as the next BeginReceive is reached.
        /// </summary>
        void m_inputQueue_ReceiveCompleted(object sender, ReceiveCompletedEventArgs e)
        {
            try
            {
                MessageQueue queue = (MessageQueue)sender;
                Message message = queue.EndReceive(e.AsyncResult);
                try
                {
                    // The body is parsed separately inside the call for each subscriber, and the
                    // calls are fired with BeginInvoke and never awaited, so subscriber exceptions
                    // do not reach this handler; a parsing failure is caught below and the loop
                    // still continues.
                    if (m_Singleton.InputMessageEvent != null)
                    {
                        (m_Singleton.InputMessageEvent.GetInvocationList().ToList()).ForEach(c => ((InputMessageDelegate)c).BeginInvoke(MessageHelper.GetInputMessage(MessageHelper.GetMessageCore(message.Body.ToString()), App.ClientContext), null, null));
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, Level.Critical);
                }
                // Runs after the inner catch, so a bad message is still disposed and the next
                // receive is still started.
                message.Dispose();
                queue.BeginReceive();

            }
            catch (ArgumentNullException ex)
            {
                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, Level.Critical);
            }
            catch (ArgumentException ex)
            {
                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, Level.Critical);
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, Level.Critical);
            }
        }

        /// <summary>
        /// метод отправляет сообщение в очередь драйвера
        /// </summary>
        /// <param name="message">сообщение</param>
        /// <param name="driverType">тип драйвера</param>
        public void SendMessage(OutputMessage message, DriverType driverType)
        {
            // The driverType must be registered in the set chosen by m_bDvrHostInit, otherwise
            // nothing is sent and nothing is reported; send errors are logged and not rethrown, so
            // the caller cannot tell a failure.
            lock (m_Singleton.m_lockSender)
            {
                try
                {
                    if (m_bDvrHostInit)
                    {
                        // The message core's string form is sent, matching the String formatter
                        // that the receiving side reads with.
                        if (m_Singleton.m_outputDvrHostQueues.Keys.Contains(driverType))
                            m_Singleton.m_outputDvrHostQueues[driverType].Send(MessageHelper.GetMessageCore(message).ToString());
                    }
                    else
                    {
                        if (m_Singleton.m_outputQueues.Keys.Contains(driverType))
                            m_Singleton.m_outputQueues[driverType].Send(MessageHelper.GetMessageCore(message).ToString());
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, Level.Critical);
                }
            }
        }
    }
}
