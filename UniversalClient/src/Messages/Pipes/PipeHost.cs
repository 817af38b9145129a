/*
 * Runs a named-pipe server that accepts clients and registers each one under the driver type
 * announced in its first message. It raises InputMessageEvent for incoming messages and sends
 * outgoing messages to every connection of a given driver type. Work is funnelled through a queue
 * of ThreadedCommand objects that Run drains on its own thread. Run also installs
 * HostSynchronizationContext there, so awaits started on that thread resume through the same
 * queue. One CancellationTokenSource governs shutdown: cancelling it stops listening and
 * connection reads, and lets Run exit once no async operations are pending.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Universal.BaseTypes.Enums;
using Universal.Common;
using Universal.Common.Messages;
using UniversalClient.Messages.Helpers;

namespace UniversalClient.Messages.Pipes
{
    /// <summary>
    /// Класс обертка, который позволяет работать с NamedPipe, как с клиентом, так и с сервером
    /// </summary>
    public class PipeHost : IMessageSender
    {
        /// <summary>
        /// StartListen picks HostPipeName for a driver host and ClientPipeName otherwise.
        /// </summary>
        internal static readonly string ClientPipeName = "UniversalClient.Pipe";
        internal static readonly string HostPipeName = "UniversalClientHost.Pipe";
        private static int WAIT_TIME = 300 * 1000; // 5 мин

        #region threaded command

        /// <summary>
        /// Абстрактная коммнда для исполнения в потоке
        /// </summary>
        public abstract class ThreadedCommand
        {
            /// <summary>
            /// Subclasses do the actual work here, and Run wraps it with exception capture.
            /// </summary>
            protected abstract void InnerRun();
            /// <summary>
            /// Захваченное исключение в процессе выполнения
            /// </summary>
            public Exception Exception { get; protected set; }

            /// <summary>
            /// Флаг, говорящий, что исключение должно быть захвачено и сохранено, а не передано выше по стеку при синхронной работе
            /// </summary>
            public bool SuppressException { get; set; }


            protected ThreadedCommand()
            {
                SuppressException = false;
                Exception = null;
            }

            /// <summary>
            /// Запуск команды на выполнение
            /// </summary>
            public void Run()
            {
                // Every exception is stored in Exception and is rethrown unless SuppressException
                // is set. A queued command without suppression therefore escapes PipeHost.Run's
                // drain loop and reaches its general catch, which ends Run.
                try
                {
                    InnerRun();
                }
                catch (Exception ex)
                {
                    Exception = ex;
                    if (!SuppressException)
                    {
                        throw;
                    }
                }
            }


            /// <summary>
            /// The overloads choose the subclass that matches the delegate's arity. The nested
            /// types are protected, so code outside ThreadedCommand builds commands only through
            /// these factories.
            /// </summary>
            public static ThreadedCommand Create(Action action)
            {
                return new ThreadedCommandAction(action);
            }

            public static ThreadedCommand Create(Action<object> action, object state)
            {
                return new ThreadedCommandActionWithState(action, state);
            }

            public static ThreadedCommand Create<T>(Action<T> action, T state)
            {
                return new ThreadedCommandActionWithState<T>(action, state);
            }

            public static ThreadedCommand Create<T1, T2>(Action<T1, T2> action, T1 state1, T2 state2)
            {
                return new ThreadedCommandActionWithState<T1, T2>(action, state1, state2);
            }

            public static ThreadedCommand Create<T1, T2, T3>(Action<T1, T2, T3> action, T1 state1, T2 state2, T3 state3)
            {
                return new ThreadedCommandActionWithState<T1, T2, T3>(action, state1, state2, state3);
            }

            public static ThreadedCommand Create<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, T1 state1, T2 state2, T3 state3, T4 state4)
            {
                return new ThreadedCommandActionWithState<T1, T2, T3, T4>(action, state1, state2, state3, state4);
            }

            public static ThreadedCommand Create<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5> action, T1 state1, T2 state2, T3 state3, T4 state4, T5 state5)
            {
                return new ThreadedCommandActionWithState<T1, T2, T3, T4, T5>(action, state1, state2, state3, state4, state5);
            }

            /// <summary>
            /// This is the only overload that takes a completion callback.
            /// HostSynchronizationContext.Send uses it to wake a thread that is waiting on an
            /// event.
            /// </summary>
            public static ThreadedCommand Create(Action<object> action, object state, Action<object> callback, object callbackState)
            {
                return new ThreadedCommandActionWithStateAndCallbackWithState(action, state, callback, callbackState);
            }

            /// <summary>
            ///  Команда, исполняющая метод без аргументов
            /// </summary>
            protected class ThreadedCommandAction : ThreadedCommand
            {
                private readonly Action _action;

                public ThreadedCommandAction(Action action)
                {
                    _action = action;
                }

                protected override void InnerRun()
                {
                    _action();
                }
            }

            /// <summary>
            /// Команда, исполняющая метод с аргументами
            /// </summary>
            protected class ThreadedCommandActionWithState : ThreadedCommand
            {
                private readonly Action<object> _action;
                private readonly object _state;

                public ThreadedCommandActionWithState(Action<object> action, object state)
                {
                    _action = action;
                    _state = state;
                }

                protected override void InnerRun()
                {
                    _action(_state);
                }
            }

            /// <summary>
            /// Команда, исполняющая метод с аргументами
            /// </summary>
            protected class ThreadedCommandActionWithState<T> : ThreadedCommand
            {
                private readonly Action<T> _action;
                private readonly T _state;

                public ThreadedCommandActionWithState(Action<T> action, T state)
                {
                    _action = action;
                    _state = state;
                }

                protected override void InnerRun()
                {
                    _action(_state);
                }
            }

            /// <summary>
            /// Команда, исполняющая метод с аргументами
            /// </summary>
            protected class ThreadedCommandActionWithState<T1, T2> : ThreadedCommand
            {
                private readonly Action<T1, T2> _action;
                private readonly T1 _state1;
                private readonly T2 _state2;

                public ThreadedCommandActionWithState(Action<T1, T2> action, T1 state1, T2 state2)
                {
                    _action = action;
                    _state1 = state1;
                    _state2 = state2;
                }

                protected override void InnerRun()
                {
                    _action(_state1, _state2);
                }
            }

            /// <summary>
            /// Команда, исполняющая метод с аргументами
            /// </summary>
            protected class ThreadedCommandActionWithState<T1, T2, T3> : ThreadedCommand
            {
                private readonly Action<T1, T2, T3> _action;
                private readonly T1 _state1;
                private readonly T2 _state2;
                private readonly T3 _state3;

                public ThreadedCommandActionWithState(Action<T1, T2, T3> action, T1 state1, T2 state2, T3 state3)
                {
                    _action = action;
                    _state1 = state1;
                    _state2 = state2;
                    _state3 = state3;
                }

                protected override void InnerRun()
                {
                    _action(_state1, _state2, _state3);
                }
            }

            /// <summary>
            /// Команда, исполняющая метод с аргументами
            /// </summary>
            protected class ThreadedCommandActionWithState<T1, T2, T3, T4> : ThreadedCommand
            {
                private readonly Action<T1, T2, T3, T4> _action;
                private readonly T1 _state1;
                private readonly T2 _state2;
                private readonly T3 _state3;
                private readonly T4 _state4;

                public ThreadedCommandActionWithState(Action<T1, T2, T3, T4> action, T1 state1, T2 state2, T3 state3, T4 state4)
                {
                    _action = action;
                    _state1 = state1;
                    _state2 = state2;
                    _state3 = state3;
                    _state4 = state4;
                }

                protected override void InnerRun()
                {
                    _action(_state1, _state2, _state3, _state4);
                }
            }

            /// <summary>
            /// Команда, исполняющая метод с аргументами
            /// </summary>
            protected class ThreadedCommandActionWithState<T1, T2, T3, T4, T5> : ThreadedCommand
            {
                private readonly Action<T1, T2, T3, T4, T5> _action;
                private readonly T1 _state1;
                private readonly T2 _state2;
                private readonly T3 _state3;
                private readonly T4 _state4;
                private readonly T5 _state5;

                public ThreadedCommandActionWithState(Action<T1, T2, T3, T4, T5> action, T1 state1, T2 state2, T3 state3, T4 state4, T5 state5)
                {
                    _action = action;
                    _state1 = state1;
                    _state2 = state2;
                    _state3 = state3;
                    _state4 = state4;
                    _state5 = state5;
                }

                protected override void InnerRun()
                {
                    _action(_state1, _state2, _state3, _state4, _state5);
                }
            }

            /// <summary>
            /// Команда, исполняющая метод с аргументами и при его завершении запуск метода обратного вызова
            /// </summary>
            protected class ThreadedCommandActionWithStateAndCallbackWithState : ThreadedCommand
            {
                private readonly Action<object> _action;
                private readonly object _state;
                private readonly Action<object> _callback;
                private readonly object _callbackState;

                public ThreadedCommandActionWithStateAndCallbackWithState(Action<object> action, object state, Action<object> callback, object callbackState)
                {
                    _action = action;
                    _state = state;
                    _callback = callback;
                    _callbackState = callbackState;
                }

                /// <summary>
                /// With SuppressException set, a failing action is swallowed here and the callback
                /// still runs. Without it, the exception propagates to Run and the callback is
                /// skipped.
                /// </summary>
                protected override void InnerRun()
                {
                    try
                    {
                        _action(_state);
                    }
                    catch (Exception)
                    {
                        if (!SuppressException)
                        {
                            throw;
                        }
                    }

                    _callback(_callbackState);
                }
            }
        }

        #endregion

        #region sync context
        /// <summary>
        /// Кастомный контекст синхронизации для задач исполняющихся в пуле потоков
        /// </summary>
        public class HostSynchronizationContext : SynchronizationContext
        {
            /// <summary>
            /// Enqueue delegate supplied by PipeHost (InternalAddCommand). Post and Send hand their
            /// work to the Run loop through it.
            /// </summary>
            private readonly Action<ThreadedCommand> _addCommandAction;
            /// <summary>
            /// Counts async operations begun under this context. Async void methods report
            /// OperationStarted and OperationCompleted to the context that is current when they
            /// start, and PipeHost.Run keeps looping while this count is non-zero.
            /// </summary>
            private int _pendingWorkCount;
            /// <summary>
            /// Captured at construction. PipeHost builds the context in its own constructor, so
            /// Send runs inline on the thread that created the PipeHost.
            /// </summary>
            private readonly int _threadId;
            private CancellationToken _token;

            public HostSynchronizationContext(Action<ThreadedCommand> addCommandAction, CancellationToken token)
            {
                _threadId = Thread.CurrentThread.ManagedThreadId;
                _addCommandAction = addCommandAction;
                _token = token;
            }

            /// <summary>
            /// On the owning thread the callback runs inline, because blocking there would never
            /// finish if that thread is the one draining the queue. From any other thread the
            /// callback is queued together with a completion callback that sets the event, and the
            /// caller blocks until that happens or the token is cancelled.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                // If the token is cancelled while waiting, the OperationCanceledException is
                // swallowed below, and Send returns even though the callback may not have run.
                try
                {
                    if (_threadId == Thread.CurrentThread.ManagedThreadId)
                    {
                        d(state);
                    }
                    else
                    {
                        using (var slim = new ManualResetEventSlim(false))
                        {
                            var syncCommand = ThreadedCommand.Create(s =>
                            {
                                d(s);
                            }, state, e => ((ManualResetEventSlim)e).Set(), slim);
                            // Suppression keeps a failing callback from ending the Run loop. The
                            // completion callback still sets the event afterwards, so the waiting
                            // thread wakes.
                            syncCommand.SuppressException = true;
                            _addCommandAction(syncCommand);

                            // закончим, если пришла команда отмены
                            slim.Wait(_token);

                            if (syncCommand.Exception != null)
                            {
                                throw syncCommand.Exception;
                            }

                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    //Пришла команда на отмену
                }
            }

            /// <summary>
            /// Есть или нет выполняющиеся задачи
            /// </summary>
            public bool HasPendingWork
            {
                get
                {
                    // CompareExchange with equal arguments works as an atomic read of the counter.
                    return Interlocked.CompareExchange(ref _pendingWorkCount, 0, 0) != 0;
                }
            }

            /// <summary>
            /// Queues the callback without waiting. Exceptions it throws are not suppressed, so
            /// they surface in PipeHost.Run.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                var newCommand = ThreadedCommand.Create(s =>
                {
                    d(s);
                }, state);

                _addCommandAction(newCommand);
            }

            /// <summary>
            /// A copy shares the enqueue delegate and the token but starts its own pending-work
            /// counter. Operations counted on a copy therefore do not affect the host context's
            /// HasPendingWork.
            /// </summary>
            public override SynchronizationContext CreateCopy()
            {
                return new HostSynchronizationContext(_addCommandAction, _token);
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref _pendingWorkCount);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref _pendingWorkCount);
            }
        }
        #endregion


        /// <summary>
        /// Флаг, определяющий, является ли хост хостом драйвера или хостом клиента
        /// </summary>
        private readonly bool _isDriverHost;

        /// <summary>
        /// Логгер
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Commands waiting to run on the Run thread. Post, Send and StartSendMessage add to it,
        /// and Run drains it.
        /// </summary>
        private readonly ConcurrentQueue<ThreadedCommand> _commandQueue;
        /// <summary>
        /// Auto-reset event set after each enqueue. One wake drains the whole queue, so several
        /// sets before a wake lose no commands.
        /// </summary>
        private readonly AutoResetEvent _newCommand;
        /// <summary>
        /// Installed as the current context by Run, and used as the counter behind Run's
        /// pending-work exit check.
        /// </summary>
        private readonly HostSynchronizationContext _syncContex;

        /// <summary>
        /// По отмене прерываются ожидание подключений и обработка команд
        /// </summary>
        private readonly CancellationTokenSource _cts;
        /// <summary>
        /// Open connections grouped by the driver type from their first message. AddConnection
        /// creates a key together with its first connection, and RemoveConnection deletes the key
        /// when its list empties, so a present key holds at least one connection.
        /// </summary>
        private readonly Dictionary<DriverType, List<PipeConnection>> _connectionsMap;
        /// <summary>
        /// Guards _connectionsMap and serialises writes to the connections in StartSendMessage.
        /// </summary>
        private object _lockConnection = new object();


        public PipeHost(bool isDriverHost,ILogger logger)
        {
            _isDriverHost = isDriverHost;
            _logger = logger;
            _cts = new CancellationTokenSource();
            _connectionsMap = new Dictionary<DriverType, List<PipeConnection>>();
            // The context keeps a delegate to InternalAddCommand, which reads _commandQueue and
            // _newCommand only when invoked, after this constructor has returned.
            _syncContex = new HostSynchronizationContext(InternalAddCommand, _cts.Token);
            _newCommand = new AutoResetEvent(false);
            _commandQueue = new ConcurrentQueue<ThreadedCommand>();
        }




        #region common methods

        /// <summary>
        /// Enqueue before signalling, so a woken Run always finds the command.
        /// </summary>
        protected void InternalAddCommand(ThreadedCommand cmd)
        {
            _commandQueue.Enqueue(cmd);
            _newCommand.Set();
        }

        /// <summary>
        /// Запускает обработчик команд
        /// </summary>
        public void Run()
        {
            // Set before StartListen, so the listen loop's awaits capture this context and resume
            // on this thread through the queue. Async void methods started here also report their
            // lifetime to it.
            SynchronizationContext.SetSynchronizationContext(_syncContex);
            try
            {
                StartListen();
                // The loop exits only when the host is cancelled and no operation is pending. A
                // wake after cancellation throws at the check below first, which ends Run even if
                // work is still pending.
                do
                {
                    // The 5000 ms timeout lets the loop recheck its exit condition even when
                    // nothing is queued.
                    if (_newCommand.WaitOne(5000))
                    {
                        //Приоритет закрытия выше приоритета синхронизации
                        _cts.Token.ThrowIfCancellationRequested();

                        ThreadedCommand c;
                        // Drains everything, including commands added while draining, before
                        // waiting again.
                        while (_commandQueue.TryDequeue(out c))
                        {
                            c.Run();
                        }
                    }
                } while (!_cts.IsCancellationRequested || _syncContex.HasPendingWork);

            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception exc)
            {
                // Ends Run after logging, including when a queued command rethrows because it was
                // not suppressed.
                _logger.WriteEntry(exc.Message + exc.StackTrace + exc.InnerException);
            }
        }

        #endregion


        #region send message part

        /// <summary>
        /// Throws OperationCanceledException once the host is cancelled, and SendMessage logs it.
        /// Otherwise the send is queued and runs later on the Run thread. There, a failing
        /// connection is closed and logged while the rest still receive the message. Close cancels
        /// that connection's token, so its reader stops at its next cancellation check and removes
        /// itself from the map.
        /// </summary>
        private void StartSendMessage(OutputMessage msg, DriverType driver)
        {
            _cts.Token.ThrowIfCancellationRequested();
            InternalAddCommand(ThreadedCommand.Create(() =>
            {
                try
                {
                    lock (_lockConnection)
                    {
                        List<PipeConnection> connList;
                        // Both a missing key and an empty list are rejected. The handler below
                        // catches this and only logs it.
                        if (!_connectionsMap.TryGetValue(driver, out connList) || connList.Count < 1)
                        {
                            throw new InvalidOperationException($"Отсутствуют подключения к хосту. Отправка сообщения не возможна {driver}");
                        }

                        // Serialised once per message and reused for every connection of the
                        // driver type.
                        var packet = MessageHelper.GetMessageCore(msg).ToString();
                        foreach (var conn in connList)
                        {
                            try
                            {
                                conn.WriteMessage(packet);
                            }
                            catch (Exception ex)
                            {
                                conn.Close();
                                _logger.WriteEntry($"{ex.Message}\r\n{ex.StackTrace}\r\n{ex.InnerException}", LoggerLevel.Warning);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    _logger.WriteEntry($"Драйвер {driver}" + exc.Message + "\r\n" + exc.StackTrace + "\r\n" + exc.InnerException);
                }
            }));
        }

        /// <summary>
        /// Returns once the send is queued. Delivery happens later on the Run thread, and failures
        /// are only logged, never reported to the caller.
        /// </summary>
        public void SendMessage(OutputMessage message, DriverType driverType)
        {
            try
            {
                StartSendMessage(message, driverType);
            }
            catch (Exception exc)
            {
                _logger.WriteEntry(exc.Message + exc.StackTrace + exc.InnerException);
            }
        }

        #endregion

        #region listen part

        /// <summary>
        /// Accepts clients one at a time. Each accepted pipe goes to InitNewConnection, whose read
        /// loop continues on its own after its first await, and the next iteration creates a fresh
        /// server instance. Cancellation ends the loop quietly, and any other failure logs and
        /// cancels the whole host.
        /// </summary>
        private async void StartListen()
        {
            var pipeName = _isDriverHost
                ? HostPipeName
                : ClientPipeName;

            var listener = new PipeListner(pipeName);

            while (true)
            {
                try
                {
                    // Because this method started under the host context, the continuation comes
                    // back to the Run thread through the queue.
                    var pipe = await listener.WaitForConnectAsync(_cts.Token);

                    InitNewConnection(pipe);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception exc)
                {
                    _logger.WriteEntry($"{exc.Message}\r\n{exc.StackTrace}\r\n{exc.InnerException}", LoggerLevel.Warning);
                    // Cancels the whole host, not just listening, which also ends every
                    // connection's reading.
                    _cts.Cancel();
                    break;
                }
            }
        }

        /// <summary>
        /// The null check runs inside the lock. A driver type seen for the first time gets a fresh
        /// list.
        /// </summary>
        private void AddConnection(PipeConnection pc, DriverType driver)
        {
            lock (_lockConnection)
            {
                if (pc == null)
                {
                    throw new InvalidOperationException($"PipeConnection не может быть null {driver}");
                }

                List<PipeConnection> connList;
                if (_connectionsMap.TryGetValue(driver, out connList))
                {
                    connList.Add(pc);
                }
                else
                {
                    var list = new List<PipeConnection>() { pc };
                    _connectionsMap[driver] = list;
                }
            }
        }

        /// <summary>
        /// A connection whose first message was never accepted still has Driver at its default 0.
        /// ParseDriverFromMsg never lets 0 into the map, so the lookup fails and nothing is
        /// removed.
        /// </summary>
        private void RemoveConnection(PipeConnection pc)
        {
            lock (_lockConnection)
            {
                List<PipeConnection> connList;
                if (!_connectionsMap.TryGetValue(pc.Driver, out connList))
                {
                    return;
                }
                connList.Remove(pc);
                if (connList.Count < 1)
                {
                    _connectionsMap.Remove(pc.Driver);
                }
            }

        }

        /// <summary>
        /// Reads the integer "Driver" parameter with 0 as its fallback. A value of 0, or no
        /// parameter at all, throws InvalidOperationException, so the connection stays
        /// unregistered.
        /// </summary>
        private DriverType ParseDriverFromMsg(string msg)
        {
            var messageCore = MessageHelper.GetMessageCore(msg);
            var drv = messageCore.CommandParams.ValueOrDefault("Driver", 0);
            if (drv == 0)
            {
                throw new InvalidOperationException($"Ошибка инициализации pipe канала. Параметр DriverType должен быть задан {messageCore.CommandName}");
            }
            return (DriverType)drv;
        }

        /// <summary>
        /// Reader loop for one client. The first message registers the connection under its driver
        /// type and is then processed like any other message. IOException (stream ended or bad
        /// header) and cancellation remove the connection and end the loop. Other unexpected
        /// exceptions are logged first and then do the same.
        /// </summary>
        private async void InitNewConnection(NamedPipeServerStream pipe)
        {
            PipeConnection connection = new PipeConnection(pipe, _cts.Token);
            var isInit = false;
            do
            {

                try
                {
                    // ConfigureAwait(false) makes this and every later iteration resume on
                    // thread-pool threads rather than the host queue. ProcessInputPackage and the
                    // locked map updates therefore run off the Run thread.
                    var value = await connection.ReadMessageAsync().ConfigureAwait(false);
                    if (!isInit)
                    {
                        var driver = ParseDriverFromMsg(value);
                        connection.SetDriverType(driver);
                        AddConnection(connection, driver);
                        isInit = true;
                    }

                    ProcessInputPackage(connection, value);
                }
                catch (OperationCanceledException)
                {
                    RemoveConnection(connection);
                    break;
                }
                catch (IOException)
                {
                    RemoveConnection(connection);
                    break;
                }
                catch (InvalidOperationException exc)
                {
                    // Logged without dropping the connection, and reading continues. For example,
                    // a first message without a valid Driver leaves isInit false, so the next
                    // message is treated as the first.
                    _logger.WriteEntry(exc.Message + exc.StackTrace + exc.InnerException);
                }
                catch (Exception exc)
                {
                    _logger.WriteEntry($"{exc.Message}\r\n{exc.StackTrace}\r\n{exc.InnerException}");
                    RemoveConnection(connection);
                    break;
                }
            } while (true);

            // When the last connection is gone and the host is still running, the host cancels
            // itself. Listening stops, and Run finishes once pending work drains.
            if (_connectionsMap.Count == 0 && !_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }

        }

        #endregion

        #region process input message

        public event InputMessageDelegate InputMessageEvent;

        /// <summary>
        /// Обработка входящего пакета: разбор сообщения и асинхронная передача
        /// его каждому подписчику InputMessageEvent
        /// </summary>
        /// <param name="connection">PipeStream подключение</param>
        /// <param name="message">JSON в виде строки (x-serialized string)</param>
        private void ProcessInputPackage(PipeConnection connection, string message)
        {
            // Each subscriber is started with BeginInvoke on a thread-pool thread and is not
            // awaited or ended here. Every subscriber gets its own input message built from the
            // same parsed core and the application-wide App.ClientContext. Only exceptions thrown
            // while parsing or starting the invocations are logged here, not those raised inside
            // handlers.
            try
            {
                if (message== null)
                    return;

                var core = MessageHelper.GetMessageCore(message);

                InputMessageEvent
                    ?.GetInvocationList()
                    .ToList()
                    .ForEach(c =>
                    {
                        ((InputMessageDelegate) c).BeginInvoke(MessageHelper.GetInputMessage(core, App.ClientContext), null,null);
                    });
            }
            catch (Exception exc)
            {
                _logger.WriteEntry(exc.Message + exc.StackTrace + exc.InnerException);
            }
        }

        #endregion

        /// <summary>
        /// Принудительно грохает все что можно и удаляет очередь событий
        /// </summary>
        public void Dispose()
        {
            // Only cancels the host token, which stops listening, ends connection reads at their
            // next check and lets Run exit. Taking the lock makes the cancellation wait for any
            // send that is currently writing.
            lock (_lockConnection)
            {
                try
                {
                    if (!_cts.IsCancellationRequested)
                    {
                        _cts.Cancel();
                    }
                }
                catch (Exception ex)
                {
                    Implements.Logger.WriteEntry(ex.Message + ex.StackTrace + ex.InnerException, Implements.Level.Critical);
                }
            }
        }
    }
}
