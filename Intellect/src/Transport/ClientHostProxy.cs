/*
 * Owns the link to an external client process: Connect finds a running client whose command line
 * fits this proxy's role, or starts one, then opens the named pipe to it. Commands go out wrapped
 * with an id from a shared counter, and SendCommandSync parks a completion source under that id.
 * Incoming pipe messages marked as answers complete that source, while all other messages go to
 * OnMsgEvent subscribers. When the process exits, the cached process is cleared and OnHostClosed
 * fires, so Connected stays false until the next Connect.
 */
using ESProm.Addons.NDebug.Common;
using ESProm.Bastion.IKDv2;
using IntellectMessages;
using IntellectMessages.Messages;
using IntellectMessages.Messages.Commands;
using Intellect.Common;
using Intellect.Messages;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static IntellectMessages.CommandsHelper;

namespace Intellect.Transport
{
    public class ClientHostProxy : IClientSender
    {
        #region fields

        private static readonly object LockIncrementObj = new object();
        private readonly bool _isDriverHost;
        private static uint _nextMsgId = 0;
        /// <summary>
        /// The counter is shared by all instances and guarded by a lock; after uint.MaxValue it
        /// restarts so the next id is 1, which means 0 is never handed out.
        /// </summary>
        private static uint NextMsgId
        {
            get
            {
                lock (LockIncrementObj)
                {
                    if (_nextMsgId == uint.MaxValue)
                        _nextMsgId = 0;
                    return ++_nextMsgId;
                }
            }
        }

        #endregion

        public event InputMessageDelegate OnMsgEvent;

        #region Constructors

        public ClientHostProxy(string pipeName, bool isDriverHost)
        {
            _isDriverHost = isDriverHost;
            _pipeProxy = new PipeHostProxy(pipeName);
            _pipeProxy.OnMsg += OnHostMessage;
        }

        #endregion

        private void OnHostMessage(object sender, string msg)
        {
            try
            {
                var inputMsg = MessageHelper.GetOutputMessage(MessageHelper.GetMessageCore(msg));

                // Answers go only to the waiting synchronous call and never reach OnMsgEvent
                // subscribers.
                if (TryGetParamValue(inputMsg.Command.CommandParams, "TypeAnswer", out MsgTypeAnswer type) && type == MsgTypeAnswer.Answer)
                {
                    SetReceiveCmd(inputMsg.Command, inputMsg.RequestID);
                    return;
                }

                // Each handler is started through BeginInvoke, so this method does not wait for
                // any of them to finish.
                OnMsgEvent?
                    .GetInvocationList()
                    .Cast<InputMessageDelegate>()
                    .ToList()
                    .ForEach(x => x?.BeginInvoke(inputMsg, null, null));
            }
            catch (Exception e)
            {
                Utils.SendDebugMessage($"{e.Message}{e.StackTrace}{e.InnerException}");
            }
            
        }

        public bool Connected => _hostProcess != null && _pipeProxy.IsHostConnected;

        /// <summary>
        /// Checks once per second for timeMs/1000 rounds, so 2500 ms gives two checks, and anything
        /// under 1000 gives none and returns false; cancellation throws OperationCanceledException.
        /// </summary>
        public bool WaitForClientRun(int timeMs, CancellationToken token)
        {
            for (int i = (timeMs / 1000), j = 0; j < i; j++)
            {
                if (Connected) return true;
                token.ThrowIfCancellationRequested();
                Task.Delay(1000, token).Wait(token);
            }

            return false;
        }

        public bool SendCommandAsync(InputCommandBase command)
        {
            return this.SendCommandAsync(command, NextMsgId);
        }

        /// <summary>
        /// Returns the pipe's send result without waiting for an answer; returns false when not
        /// connected.
        /// </summary>
        private bool SendCommandAsync(InputCommandBase command, uint msgId)
        {
            if (!Connected) return false;
            var inputMessage = MessageHelper.GetMessageCore(new InputMessage(msgId, Guid.Empty, command));
            return _pipeProxy.SendMsg(inputMessage.ToString());
        }

        private readonly ConcurrentDictionary<uint, TaskCompletionSource<OutputCommandBase>> _receiveCmdMap =
            new ConcurrentDictionary<uint, TaskCompletionSource<OutputCommandBase>>();

        /// <summary>
        /// The waiter is stored before sending so that an answer arriving at once still finds it. A
        /// timeout removes the waiter and throws TimeoutException; a cancelled token removes it and
        /// rethrows the cancellation.
        /// </summary>
        public OutputCommandBase SendCommandSync(InputCommandBase sendCmd, CancellationToken token = default, int timeout = 20000)
        {
            var tcs = new TaskCompletionSource<OutputCommandBase>();
            var msgId = NextMsgId;
            _receiveCmdMap[msgId] = tcs;
            var timeOutOccured = true;
            try
            {
                if (!this.SendCommandAsync(sendCmd, msgId)) return null;
                if (tcs.Task.Wait(timeout, token))
                    return tcs.Task.Result;
            }
            catch (OperationCanceledException)
            {
                timeOutOccured = false;
            }
                   
            if (_receiveCmdMap.TryRemove(msgId, out tcs))
            {
                tcs?.SetCanceled();
                tcs?.Task.Dispose();
            }
            token.ThrowIfCancellationRequested();
            if (timeOutOccured)
                throw new TimeoutException("Истекло время ожидания ответа от клиента");
            return null;
        }

        public T SendCommandSync<T>(InputCommandBase sendCmd, CancellationToken token = default, int timeout = 20000) where T : OutputCommandBase
        {
            // An answer of another command type comes back as null.
            return SendCommandSync(sendCmd, token, timeout) as T;
        }

        /// <summary>
        /// TryRemove makes this answer path and the timeout path in SendCommandSync compete for the
        /// same entry, so an answer arriving after a timeout finds nothing and is dropped.
        /// </summary>
        private void SetReceiveCmd(OutputCommandBase cmd, uint msgId)
        {
            try
            {
                TaskCompletionSource<OutputCommandBase> tcs;
                if (_receiveCmdMap.TryRemove(msgId, out tcs))
                {
                    tcs.SetResult(cmd);
                }
            }
            catch (Exception e)
            {
                Utils.SendDebugMessage($"{e.Message}{e.StackTrace}{e.InnerException}");
            }
        }

        /// <summary>
        /// Starts with an empty handler, so the event is not null when first raised.
        /// </summary>
        public event EventHandler OnHostClosed = (e, n) => { };

        /// <summary>
        /// Fails without touching the pipe when no client process can be found or started.
        /// </summary>
        public bool Connect()
        {
            if (!CheckHost(_isDriverHost))
            {
                return false;
            }
            return _pipeProxy.ConnectToHost();
        }

        /// <summary>
        /// The field is cleared before disconnecting, so a second Dispose returns at once; the
        /// client process is not stopped here.
        /// </summary>
        public void Dispose()
        {
            if (_pipeProxy == null) return;
            var tempPipe = _pipeProxy;
            _pipeProxy = null;
            tempPipe.OnMsg -= OnHostMessage;
            tempPipe.DisconnectFromHost(false);
        }

        private PipeHostProxy _pipeProxy;
        private const int WaitTime = 20000;

        /// <summary>
        /// Clients are matched first by process name, then by command line. A driver-host proxy
        /// wants one whose arguments match the ClientArgsHost pattern, and any other proxy wants
        /// one whose arguments do not. A process whose command line cannot be read is skipped.
        /// </summary>
        private static Process GetStartedClient(bool isProcDriverHost)
        {
            var clientProcesses = Process.GetProcessesByName(DriverConst.ClientProcessName);

            if (clientProcesses != null && clientProcesses.Length < 1) return null;

            return clientProcesses.FirstOrDefault(x =>
                {
                    var argsString = Utils.GetCommandLineWmi(x);
                    if (argsString == null) return false;

                    var isPathHostDriver = Regex.IsMatch(argsString, DriverConst.ClientArgsHost, RegexOptions.None);
                    if (!isProcDriverHost)
                        return !isPathHostDriver;
                    return isPathHostDriver;
                });

        }

        private Process _hostProcess;

        private bool CheckHost(bool isDriverHost)
        {
            if (_hostProcess != null) return true;

            var hostProcess = GetStartedClient(isDriverHost);

            // The global mutex, waited on for up to WaitTime ms, lets only one process at a time
            // repeat the search and start a client, so two proxies do not each launch one.
            if (hostProcess == null)
                using (var gMutex = new GlobalMutex(DriverConst.StartUcMutexName))
                    try
                    {
                        gMutex.WaitOne(WaitTime);

                        hostProcess = GetStartedClient(isDriverHost);
                        _hostProcess = hostProcess ?? CLientStart(isDriverHost);

                        if (_hostProcess == null)
                            return false;
                    }
                    finally
                    {
                        gMutex.ReleaseMutex();
                    }
            else
                _hostProcess = hostProcess;
               
            // Needed so that Exited is raised and HostProcessOnExited can clear the cached
            // process.
            _hostProcess.EnableRaisingEvents = true;
            _hostProcess.Exited += HostProcessOnExited;
            return _hostProcess != null;
        }

        /// <summary>
        /// Starts the client hidden, from its own directory, with host or normal arguments; a
        /// missing executable or a start failure is logged and yields null.
        /// </summary>
        private static Process CLientStart(bool isDriverHost)
        {
            try
            {
                var startArgs = isDriverHost ? DriverConst.ClientArgsHost : DriverConst.ClientArgsNormal;

                if (File.Exists(DriverConst.ClientFullPath))
                {
                    var processInfo = new ProcessStartInfo(DriverConst.ClientFullPath)
                    {
                        UseShellExecute = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = startArgs,
                        WorkingDirectory = DriverConst.ClientDir
                    };

                    return Process.Start(processInfo);
                }
                else
                    throw new FileNotFoundException("Не найден файл " + DriverConst.ClientFullPath);
            }
            catch (Exception e)
            {
                Utils.SendDebugMessage(e.Message + e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Clearing _hostProcess makes Connected false, and makes the next Connect search for or
        /// start a client again.
        /// </summary>
        private void HostProcessOnExited(object sender, EventArgs eventArgs)
        {
            try
            {
                _hostProcess.Exited -= HostProcessOnExited;
                _hostProcess = null;
                OnHostClosed?.Invoke(this, new EventArgs());
            }
            catch (Exception e)
            {
                Utils.SendDebugMessage(e.Message + e.StackTrace);
            }

        }
    }
}
