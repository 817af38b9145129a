using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Intellect.Common;

namespace Intellect.Transport
{
    /// <summary>
    /// Client end of a host program's named pipe. Every message goes as 4 zero bytes, the length of
    /// its UTF-8 text as int32, then that text; messages read from the pipe raise OnMsg.
    /// </summary>
    public class PipeHostProxy
    {
        /// <summary>
        /// Connect throws after this many milliseconds (2 s) if the host has not opened its end of
        /// the pipe.
        /// </summary>
        private const int ConnectTimeout = 2000;
        private readonly string _pipeName;
        private NamedPipeClientStream _pipe;

        public PipeHostProxy(string pipeName)
        {
            _pipeName = pipeName;
        }

        public event EventHandler<string> OnMsg;
        public event EventHandler OnHostClosed;

        public bool IsHostConnected => _pipe?.IsConnected == true;

        public bool ConnectToHost()
        {
            if (IsHostConnected) return true;
            var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                pipe.Connect(ConnectTimeout);
            }
            catch (Exception e)
            {
                // A failed attempt is disposed here, so _pipe and any running read loop stay as
                // they were.
                pipe.Dispose();
                Utils.SendDebugMessage($"{_pipeName}: {e.Message}");
                return false;
            }
            // _pipe is set before the read loop starts, so the loop's final identity check sees
            // this pipe as current.
            _pipe = pipe;
            Task.Run(() => ReadRoutine(pipe));
            return true;
        }

        public bool SendMsg(string msg)
        {
            var pipe = _pipe;
            if (pipe == null || !pipe.IsConnected) return false;
            var body = Encoding.UTF8.GetBytes(msg);
            var packet = new byte[8 + body.Length];
            // Bytes 0..3 stay zero and the length goes in native byte order; for "ab" the packet
            // is 10 bytes with 2 at offset 4.
            BitConverter.GetBytes(body.Length).CopyTo(packet, 4);
            body.CopyTo(packet, 8);
            try
            {
                // The lock keeps packets from concurrent senders from interleaving on the stream.
                lock (pipe) pipe.Write(packet, 0, packet.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads until the host closes the pipe or sends a header that does not start with zeros.
        /// </summary>
        private void ReadRoutine(PipeStream pipe)
        {
            try
            {
                var header = new byte[8];
                while (ReadAll(pipe, header) && BitConverter.ToInt32(header, 0) == 0)
                {
                    var body = new byte[BitConverter.ToInt32(header, 4)];
                    if (!ReadAll(pipe, body)) break;
                    OnMsg?.Invoke(this, Encoding.UTF8.GetString(body));
                }
            }
            catch (Exception) { }
            // Only the current pipe is torn down and reported, so an old loop ending after a
            // disconnect or reconnect leaves the newer pipe alone.
            if (_pipe == pipe) DisconnectFromHost(true);
        }

        private static bool ReadAll(Stream stream, byte[] buffer)
        {
            // Read may return fewer bytes than asked, so it loops until the buffer is full; 0
            // means the host closed the pipe.
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            return true;
        }

        public void DisconnectFromHost(bool fireEvent)
        {
            var pipe = _pipe;
            // _pipe is cleared before Dispose, so the read loop that then ends fails its identity
            // check and does not raise OnHostClosed a second time.
            _pipe = null;
            if (pipe == null) return;
            pipe.Dispose();
            if (fireEvent) OnHostClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
