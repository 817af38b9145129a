/*
 * Creates one named-pipe server instance per call and waits asynchronously for a client. It turns
 * the Begin/End wait API into a Task through a TaskCompletionSource. The access rules give
 * everyone read and write access and the current user full control. Cancelling the token closes
 * the waiting instance, and the callback then completes the task as cancelled, so the caller sees
 * an OperationCanceledException.
 */
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace UniversalClient.Messages.Pipes
{
    /// <summary>
    /// Обертка над ServerStreamPipe для асинхронного ожидания сообщений
    /// </summary>
    internal class PipeListner
    {
        /// <summary>
        /// Access rules built once and reused for every server instance this listener creates.
        /// </summary>
        private readonly PipeSecurity _acl;

        public string PipeName { get; }

        public PipeListner(string pipeName)
        {
            PipeName = pipeName;
            var id = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            _acl = new PipeSecurity();
            _acl.AddAccessRule(new PipeAccessRule(id, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            _acl.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
        }

        internal async Task<NamedPipeServerStream> WaitForConnectAsync(CancellationToken token)
        {
            // сервер создает входящую трубу
            var srvPipeForConnect = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 8192, 8192, _acl);
            // Completed only by ConnectCallback, which runs both when a client connects and after
            // the cancel handler has closed the pipe.
            var tcs = new TaskCompletionSource<object>();

            // Passing true runs the registered close through the synchronization context that is
            // current at registration, if there is one. The registration is disposed once the wait
            // ends, so a later cancellation no longer closes a pipe that is already connected.
            using (token.Register(StopWaitForConnect, srvPipeForConnect, true))
            {
                // токен передается в состоянии, чтобы проверить отмену в обратном вызове
                var state = new Tuple<NamedPipeServerStream, CancellationToken, TaskCompletionSource<object>>(srvPipeForConnect, token, tcs);
                srvPipeForConnect.BeginWaitForConnection(ConnectCallback, state);

                await tcs.Task;
                return srvPipeForConnect;
            }
        }

        private void StopWaitForConnect(object obj)
        {
            // Closing the instance aborts the pending BeginWaitForConnection, which invokes
            // ConnectCallback. Errors from Close are ignored.
            var pipe = (NamedPipeServerStream) obj;

            try
            {
                pipe.Close();
            }
            catch
            {
            }
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            var state = (Tuple<NamedPipeServerStream, CancellationToken, TaskCompletionSource<object>>) ar.AsyncState;
            // On cancellation the task is marked cancelled first. EndWaitForConnection is still
            // called below, but the later TrySetResult or TrySetException then has no effect.
            if (state.Item2.IsCancellationRequested)
            {
                state.Item3.TrySetCanceled();
            }

            try
            {
                // Throws when the pipe was closed or the wait failed. That exception becomes the
                // task's fault unless the task was already cancelled.
                state.Item1.EndWaitForConnection(ar);
                state.Item3.TrySetResult(null);
            }
            catch (Exception exc)
            {
                state.Item3.TrySetException(exc);
            }
        }
    }
}
