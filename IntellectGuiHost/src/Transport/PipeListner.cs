/*
 * Accepts connections on one fixed pipe name, returning one connected server stream per
 * WaitForConnectAsync call. It wraps the BeginWaitForConnection and EndWaitForConnection pair in a
 * task. Cancelling the token closes the waiting pipe, which ends the wait with an error or
 * cancellation.
 */
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using IntellectModels;

namespace IntellectGuiHost.Transport
{
    internal class PipeListner
    {
        private const string PipeName = CommonConst.IntellectGuiPipeName;

        private readonly PipeSecurity _acl;
        public PipeListner()
        {
            // The access list holds a single rule: full control for the account running the
            // process.
            var propertyOwner = WindowsIdentity.GetCurrent().User;
            _acl = new PipeSecurity();
            PipeAccessRule admin = new PipeAccessRule(propertyOwner, PipeAccessRights.FullControl, AccessControlType.Allow);
            _acl.AddAccessRule(admin);
        }

        internal async Task<NamedPipeServerStream> WaitForConnectAsync(CancellationToken token)
        {
            // -1 instances means the system maximum, so a new server instance can be created for
            // each wait while earlier ones stay connected. The pipe uses byte mode and
            // asynchronous I/O with 8192-byte buffers.
            var srvPipeForConnect = new NamedPipeServerStream(PipeName, PipeDirection.InOut, -1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 8192, 8192, _acl);
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
            // Cancelling closes the waiting pipe, which makes the pending wait finish in
            // ConnectCallback. The registration is disposed when the method exits, so it cannot
            // close a pipe that has already connected.
            using (var registration = token.Register(StopWaitForConnect, srvPipeForConnect, true))
            {
                var tuple = Tuple.Create(srvPipeForConnect, token, tcs);
                srvPipeForConnect.BeginWaitForConnection(ConnectCallback, tuple);

                await tcs.Task;

                return srvPipeForConnect;
            }
        }

        private void StopWaitForConnect(object obj)
        {
            var pipe = (NamedPipeServerStream)obj;
            try
            {
                pipe.Close();
            }
            catch { }
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            var tuple = (Tuple<NamedPipeServerStream, CancellationToken, TaskCompletionSource<object>>)ar.AsyncState;

            // On cancellation the task is marked cancelled first, so the TrySet calls below have
            // no further effect.
            if (tuple.Item2.IsCancellationRequested)
            {
                tuple.Item3.TrySetCanceled();
            }

            try
            {
                tuple.Item1.EndWaitForConnection(ar);
                tuple.Item3.TrySetResult(null);
            }
            catch (Exception e)
            {
                tuple.Item3.TrySetException(e);
            }
        }

    }
}
