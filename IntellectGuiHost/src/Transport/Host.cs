/*
 * Runs the GUI side of a named-pipe link. Run installs HostSynchronizationContext and runs a loop
 * on the calling thread that executes queued ThreadedCommand objects. Pipe writes, posted
 * callbacks and the awaits in StartListen and InitNewConnection therefore all resume on that one
 * thread. Each incoming package is acknowledged first. Commands then go to the thread pool, which
 * opens configuration or PTZ windows through the WPF dispatcher. Answers complete the waiting
 * SendMessage call whose id matches. The loop ends after the shared cancellation source fires and
 * no async void operation is still counted as pending. The source fires on a listener failure or
 * when the last connection drops.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using IntellectGuiHost.Config;
using IntellectGuiHost.Config.Models;
using IntellectGuiHost.Config.ViewModels;
using IntellectGuiHost.Ptz;
using IntellectModels;
using IntellectModels.ConfigModels;
using Newtonsoft.Json;

namespace IntellectGuiHost.Transport
{
    internal class Host
    {
        public Dispatcher CurrentDispatcher => Application.Current.Dispatcher;

        /// <summary>
        /// Work waiting to run on the Run thread. InternalAddCommand fills it, from any thread,
        /// both directly and through the synchronization context.
        /// </summary>
        private readonly ConcurrentQueue<ThreadedCommand> _commandQueue;
        /// <summary>
        /// Auto-reset: one Set wakes the loop, which then drains the whole queue. Several enqueues
        /// between wakes are therefore handled in a single pass.
        /// </summary>
        private readonly AutoResetEvent _newCommand;
        private readonly HostSynchronizationContext _syncContex;
        /// <summary>
        /// Requests waiting for an answer, keyed by the id that was sent. An answer package whose
        /// HostMsgId matches a key completes that entry.
        /// </summary>
        private readonly ConcurrentDictionary<long, TaskCompletionSource<Message>> _inputMsgMap = new ConcurrentDictionary<long, TaskCompletionSource<Message>>();
        /// <summary>
        /// Shared shutdown signal for the loop, the listener, each connection (through linked
        /// sources) and new sends.
        /// </summary>
        private readonly CancellationTokenSource _cts;
        /// <summary>
        /// Open connections. InitNewConnection adds and removes them, and StartSendMessage writes
        /// to each one.
        /// </summary>
        private readonly List<PipeConnection> _connections;

        /// <summary>
        /// Incremented before use, so the first id is 1. The value 0, used by SendMessageAsync,
        /// therefore never matches a waiting request.
        /// </summary>
        private long _nextMsgId;
        private readonly IClientProxySdk _sdk;
        private readonly PtzShowSingle _ptzShowSingle;
        private ConfigView _config;

        /// <summary>
        /// The command is enqueued before the event is set, so the woken loop always finds it.
        /// </summary>
        protected void InternalAddCommand(ThreadedCommand cmd)
        {
            _commandQueue.Enqueue(cmd);
            _newCommand.Set();
        }


        private long NextMsgId => Interlocked.Increment(ref _nextMsgId);

        #region Public methods

        /// <summary>
        /// HostSynchronizationContext records the id of the thread running this constructor, and
        /// its Send runs callbacks inline only on that thread.
        /// </summary>
        public Host()
        {
            _cts = new CancellationTokenSource();
            _connections = new List<PipeConnection>(2);
            _syncContex = new HostSynchronizationContext(InternalAddCommand, _cts.Token);
            _newCommand = new AutoResetEvent(false);
            _commandQueue = new ConcurrentQueue<ThreadedCommand>();
            _sdk = new ClientProxySdk(this);
            _ptzShowSingle = new PtzShowSingle(_sdk);
        }

        public void Run()
        {
            // Installed before StartListen so that the awaits in the listener and connection loops
            // resume through Post on this loop.
            SynchronizationContext.SetSynchronizationContext(_syncContex);

            try
            {
                StartListen();
                do
                {
                    // The 5000 ms timeout lets the loop recheck its exit condition even when no
                    // command arrives.
                    if (_newCommand.WaitOne(5000))
                    {
                        // Cancellation seen after a wake ends the loop through the
                        // OperationCanceledException catch, even if commands are still queued.
                        _cts.Token.ThrowIfCancellationRequested();
                        while (_commandQueue.TryDequeue(out ThreadedCommand c))
                        {
                            // A command that does not suppress exceptions ends the loop through
                            // the general catch below.
                            c.Run();
                        }
                    }
                } while (!_cts.IsCancellationRequested || _syncContex.HasPendingWork);        
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + e.StackTrace + e.InnerException, LoggerMsgLevel.Release);
            }
        }

        /// <summary>
        /// Fire-and-forget. Id 0 creates no waiting entry, and if the host is already cancelled the
        /// message is dropped without an error.
        /// </summary>
        public void SendMessageAsync(Message msg)
        {
            try
            {
                StartSendMessage(msg, msgId: 0);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Метод отправляет сообщение в хост и ожидает ответ
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="waitTime">Кол-во мс ожидания ответа</param>
        /// <param name="token"></param>
        /// <returns>Возвращает сообщение</returns>
        public Message SendMessage(Message msg, int waitTime, CancellationToken token = default)
        {
            // The waiter is registered before sending, so an answer that arrives quickly still
            // finds it.
            long msgId = NextMsgId;
            var getResponseTask = new TaskCompletionSource<Message>();
            _inputMsgMap[msgId] = getResponseTask;
            StartSendMessage(msg, msgId);

            // Blocks the caller for up to waitTime ms. If token is cancelled, Wait throws
            // OperationCanceledException instead.
            if (getResponseTask.Task.Wait(waitTime, token))
            {
                return getResponseTask.Task.Result;
            }

            // On timeout the entry is removed and cancelled, so a late answer with this id is no
            // longer matched.
            if (_inputMsgMap.TryRemove(msgId, out TaskCompletionSource<Message> mm))
            {
                mm?.TrySetCanceled();
            }
            throw new TimeoutException("Истекло время ожидания ответа от драйвера");
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Throws at once once the host is cancelled. Otherwise the write is queued, so writes to
        /// the pipes happen one at a time on the Run thread.
        /// </summary>
        private void StartSendMessage(Message msg, long msgId)
        {
            _cts.Token.ThrowIfCancellationRequested();
            InternalAddCommand(ThreadedCommand.Create(() =>
            {
                // With no connections the message is only logged. A SendMessage waiting for its
                // answer then ends with TimeoutException.
                if (_connections?.Count < 1)
                {
                    Logger.WriteEntry("Отсутствуют подключения к хосту. Отправка сообщения не возможна", LoggerMsgLevel.Debug);
                    return;
                }
                foreach (var con in _connections)
                {
                    try
                    {
                        // Every connection gets the same message with ack 0 as a Command package.
                        // A failed write cancels only that connection's token and leaves the
                        // others in the loop.
                        con.WriteMessage(msg, 0, msgId, PackageType.Command);
                    }
                    catch (Exception e)
                    {
                        con.Close();
                        Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, LoggerMsgLevel.Debug);
                    }
                    
                }
            }));
        }


        /// <summary>
        /// As an async void method it counts as pending work in the installed context. Connections
        /// are accepted one after another, and each goes to InitNewConnection without being
        /// awaited, so its read loop runs alongside further accepts.
        /// </summary>
        private async void StartListen()
        {
            var lisner = new PipeListner();
            while (true)
            {
                try
                {
                    var pipe = await lisner.WaitForConnectAsync(_cts.Token);
                    InitNewConnection(pipe);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, LoggerMsgLevel.Debug);
                    // Any listener failure other than cancellation shuts the whole host down.
                    _cts.Cancel();
                    break;
                }
            }
        }


        /// <summary>
        /// Read loop for one connection. Cancellation, an IO error from a closed peer, or any other
        /// failure removes the connection and ends the loop.
        /// </summary>
        private async void InitNewConnection(NamedPipeServerStream pipe)
        {
            var connection = new PipeConnection(pipe, _cts.Token);
            _connections.Add(connection);
            while (true)
            {
                try
                {
                    var msg = await connection.ReadMessageAsync();
                    ProcessInputPackage(connection, msg);
                }
                catch (OperationCanceledException)
                {
                    _connections.Remove(connection);
                    break;
                }
                catch (System.IO.IOException)
                {
                    _connections.Remove(connection);
                    break;
                }
                catch (Exception e)
                {
                    Logger.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, LoggerMsgLevel.Release);
                    _connections.Remove(connection);
                    break;
                }
            }

            // When the last connection goes, the host cancels itself so Run can exit. For example,
            // with a single client, that client disconnecting ends the host.
            if(_connections.Count == 0 && !_cts.IsCancellationRequested)
                _cts.Cancel();
        }

        private void ProcessInputPackage(PipeConnection connection, DataPackage pack)
        {
            if (pack == null)
                return;

            // Every non-null package is acknowledged with its own Ack value, even one that carries
            // no message.
            SendAckMsg(connection, pack.Ack);

            if (pack.Msg == null)
                return;

            var msg = pack.Msg;
            // Commands run on the thread pool so that a slow handler does not hold up the loop
            // reading packages. Every other package type is handled as an answer.
            if (pack.Type == PackageType.Command)
            {
                Task.Run(() => ProcessQueryMsg(msg));
                return;
            }
            ProcessAnswerPack(pack);
        }

        private void SendAckMsg(PipeConnection connection, long ack)
        {
            // Sends the peer's Ack value back as an Answer package, together with a fresh id taken
            // from the same counter as requests.
            connection.WriteMessage(new Message { Type = GuiMessageType.Ack }, ack: ack, hostMsgId: NextMsgId, packType: PackageType.Answer); 
        }

        /// <summary>
        /// Command types other than the four handled here are ignored. Deserialization or handler
        /// failures are logged.
        /// </summary>
        private void ProcessQueryMsg(Message msg)
        {
            try
            {
                switch (msg.Type)
                {
                    case GuiMessageType.ConfigViewInfo:
                        {
                            var info = JsonConvert.DeserializeObject<WindowInfo>(msg.Data);
                            // ShowDialog runs inside this dispatcher callback and returns only
                            // when the dialog closes. After that, _config is cleared.
                            CurrentDispatcher.BeginInvoke(new Action(() =>
                            {
                                var vm = new ConfigViewModel(new ConfigModel(_sdk));

                                // Blocks are editable exactly when the request's EditedMode is
                                // false.
                                vm.EditableBlockMode = !info.EditedMode;

                                _config = new ConfigView(info.Handle, vm);
                                _config.Topmost = true;

                                _config.ShowDialog();

                                _config = null;
                            }));
                            break;
                        }
                    case GuiMessageType.PtzViewInfo:
                        {
                            var viewInfo = JsonConvert.DeserializeObject<PtzViewInfo>(msg.Data);

                            // PtzShowSingle moves the work onto the WPF dispatcher itself, so it
                            // is called directly from this pool thread.
                            _ptzShowSingle.ShowWindow(viewInfo.Camera, viewInfo.Handle);

                            break;
                        }

                    case GuiMessageType.ClosePTZView:
                        {
                            _ptzShowSingle.CloseWindow();
                            break;
                        }
                    case GuiMessageType.ShowAllPTZView:
                        {
                            var showAllCommandInfo = JsonConvert.DeserializeObject<ShowAllCommandInfo>(msg.Data);

                            _ptzShowSingle.SetWindowState(showAllCommandInfo.Visible);
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + e.StackTrace + e.InnerException, LoggerMsgLevel.Release);
            }
        }

        private void ProcessAnswerPack(DataPackage pack)
        {
            try
            {
                // Removing the entry before completing it means each id completes its waiter at
                // most once. Ids with no entry, such as 0 or a request that already timed out, are
                // dropped.
                if (_inputMsgMap.TryRemove(pack.HostMsgId, out TaskCompletionSource<Message> mm))
                {
                    mm.SetResult(pack.Msg);
                }
            }
            catch (Exception e)
            {
                Logger.WriteEntry(e.Message + e.StackTrace + e.InnerException, LoggerMsgLevel.Release);
            }
        }

        #endregion


        /// <summary>
        /// Unit of work for the Run loop. Each subclass binds a delegate to its arguments when
        /// created and invokes it later in InnerRun. The Create overloads pick the subclass that
        /// matches the delegate's shape.
        /// </summary>
        internal abstract class ThreadedCommand
        {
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
            /// Used by HostSynchronizationContext.Send. With SuppressException set, an exception
            /// from the action is swallowed here and the callback still runs, which releases the
            /// waiting thread. Without it, the exception propagates and the callback is skipped.
            /// </summary>
            protected class ThreadedCommandActionWithStateAndCallbackWithState : ThreadedCommand
            {
                private readonly Action<object> _action;
                private readonly object _state;
                private readonly Action<object> _callback;
                private readonly object _callbackState;
                public ThreadedCommandActionWithStateAndCallbackWithState(
                    Action<object> action,
                    object state,
                    Action<object> callback,
                    object callbackState)
                {
                    _action = action;
                    _state = state;
                    _callback = callback;
                    _callbackState = callbackState;
                }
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

            /// <summary>
            /// The subclass-specific call of the bound delegate.
            /// </summary>
            protected abstract void InnerRun();

            /// <summary>
            /// When false, Run rethrows any exception from InnerRun. When true, Run records it in
            /// Exception and returns normally.
            /// </summary>
            public bool SuppressException { get; set; } = false;
            public Exception Exception { get; protected set; } = null;

            /// <summary>
            /// Entry point used by the Run loop. The recorded Exception is whatever InnerRun threw
            /// last.
            /// </summary>
            public void Run()
            {
                try
                {
                    InnerRun();
                }
                catch (Exception e)
                {
                    Exception = e;
                    if (!SuppressException)
                    {
                        throw;
                    }
                }
            }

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
            public static ThreadedCommand Create(Action<object> action, object state, Action<object> callback, object callbackState)
            {
                return new ThreadedCommandActionWithStateAndCallbackWithState(action, state, callback, callbackState);
            }
        }

        /// <summary>
        /// Routes Post, and Send from other threads, into the Host command queue, so callbacks run
        /// on the Run thread. It also counts operations reported through OperationStarted and
        /// OperationCompleted, which Run reads through HasPendingWork.
        /// </summary>
        internal class HostSynchronizationContext : SynchronizationContext
        {
            private readonly int _threadId;
            private readonly Action<ThreadedCommand> _addCommandAction;
            private int _pendingWorkCount;
            private CancellationToken _token;
            public HostSynchronizationContext(Action<ThreadedCommand> addCommandAction, CancellationToken token)
            {
                _token = token;
                _threadId = Thread.CurrentThread.ManagedThreadId;
                _addCommandAction = addCommandAction;
            }
            /// <summary>
            /// On the owning thread the callback runs inline. From any other thread it is queued,
            /// and the caller blocks until the command's callback sets the event. Cancelling the
            /// host token ends that wait, and the resulting OperationCanceledException is
            /// swallowed.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                try
                {
                    if (_threadId == Thread.CurrentThread.ManagedThreadId)
                    {
                        d(state);
                    }
                    else
                    {
                        using (var resetEvent = new ManualResetEventSlim(false))
                        {
                            var command = ThreadedCommand.Create((s) => 
                            {
                                d(s);
                            }, 
                            state, 
                            (e) => 
                            {
                                ((ManualResetEventSlim)e).Set();
                            }, resetEvent);
                            // Makes sure the event is still set when the callback throws, so the
                            // caller waiting below is not left blocked.
                            command.SuppressException = true;
                            _addCommandAction(command);
                            resetEvent.Wait(_token);
                            if(command.Exception != null)
                            {
                                throw command.Exception;
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }

            /// <summary>
            /// CompareExchange with equal values is an atomic read. It changes nothing and returns
            /// the current count.
            /// </summary>
            public bool HasPendingWork => Interlocked.CompareExchange(ref _pendingWorkCount, 0, 0) != 0;

            /// <summary>
            /// Never blocks. The callback runs later on the Run thread, in queue order with other
            /// commands.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                var command = ThreadedCommand.Create((s) =>
                {
                    d(s);
                }, state);
                _addCommandAction(command);
            }
            /// <summary>
            /// The copy shares the queue and token but records the thread that calls CreateCopy as
            /// its owning thread.
            /// </summary>
            public override SynchronizationContext CreateCopy()
            {
                return new HostSynchronizationContext(_addCommandAction, _token);
            }
            public override void OperationStarted()
            {
                // Called at the start of an async void method whose context is this one. The
                // matching OperationCompleted call decrements the count.
                Interlocked.Increment(ref _pendingWorkCount);
            }
            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref _pendingWorkCount);
            }
        }
    }
}
