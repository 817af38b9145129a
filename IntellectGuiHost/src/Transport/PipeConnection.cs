/*
 * Frames DataPackage objects over a pipe stream. Each frame is an 8-byte header, holding a 32-bit
 * zero marker followed by a 32-bit body length, then the package serialized as UTF-8 JSON. Writes
 * are synchronous and complete a whole frame. Reads are asynchronous, fill the header and the body
 * in full, and use a token linked to the host's, so either cancelling the host or calling Close
 * stops them.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IntellectModels;
using Newtonsoft.Json;

namespace IntellectGuiHost.Transport
{
    internal class PipeConnection
    {
        /// <summary>
        /// 4 bytes of marker plus 4 bytes of length.
        /// </summary>
        public static readonly int HeaderSize = 8;

        /// <summary>
        /// A null package becomes an all-zero header, which is a frame with an empty body. For a
        /// 20-byte JSON body the packet is 28 bytes, and bytes 4 to 7 hold 20. BitConverter writes
        /// the length in the machine's byte order.
        /// </summary>
        private static byte[] Pack(DataPackage message)
        {
            if (message == null)
                return new byte[HeaderSize];

            using (var mstream = new MemoryStream())
            {
                mstream.Write(new byte[HeaderSize], 0, HeaderSize);

                var jsonMsg = JsonConvert.SerializeObject(message);
                var buff = Encoding.UTF8.GetBytes(jsonMsg);
                mstream.Write(buff, 0, buff.Length);
                mstream.Position = 0;

                var packet = mstream.ToArray();
                Buffer.BlockCopy(BitConverter.GetBytes((uint)0), 0, packet, 0, sizeof(uint));
                Buffer.BlockCopy(BitConverter.GetBytes(packet.Length - HeaderSize), 0, packet, 4, sizeof(uint));

                return packet;
            }
        }
        private readonly PipeStream _pipe;
        private readonly CancellationTokenSource _cts;

        public  PipeConnection(PipeStream pipe, CancellationToken token)
        {
            _pipe = pipe;
            _cts = CancellationTokenSource.CreateLinkedTokenSource(token);
        }

        public void WriteMessage(Message msg, long ack, long hostMsgId, PackageType packType)
        {
            var buffMsg = Pack(new DataPackage { Ack = ack, Msg = msg, HostMsgId = hostMsgId, Type = packType });
            _pipe.Write(buffMsg, 0, buffMsg.Length);
        }

        /// <summary>
        /// A non-zero marker or a negative length raises IOException, which Host handles by
        /// dropping the connection.
        /// </summary>
        private static int AnalyzeHeader(byte[] header)
        {
            if (header.Length != HeaderSize)
                throw new ArgumentException();

            if (BitConverter.ToInt32(header, 0) != 0)
                throw new IOException();

            var length = BitConverter.ToInt32(header, 4);
            if (length < 0)
                throw new IOException();

            return length;
        }

        /// <summary>
        /// Loops because ReadAsync may return fewer bytes than requested. A return of 0 means the
        /// peer closed the stream, reported as IOException.
        /// </summary>
        private static async Task CompleteBufferReadAsync(Stream pipe, byte[] buffer, CancellationToken token)
        {
            int readed = 0;
            while (readed != buffer.Length)
            {
                token.ThrowIfCancellationRequested();
                int length = await pipe.ReadAsync(buffer, readed, buffer.Length - readed, token);
                if (length == 0)
                    throw new IOException();
                readed += length;
            }
        }

        /// <summary>
        /// Reads in pieces of at most 8192 bytes until length bytes have arrived. A length of 0
        /// returns an empty array without reading.
        /// </summary>
        private static async Task<byte[]> ReadBodyAsync(Stream pipe, int length, CancellationToken token)
        {
            using (var body = new MemoryStream())
            {
                var chunk = new byte[Math.Min(length, 8192)];
                int remaining = length;
                while (remaining > 0)
                {
                    token.ThrowIfCancellationRequested();
                    int read = await pipe.ReadAsync(chunk, 0, Math.Min(chunk.Length, remaining), token);
                    if (read == 0)
                        throw new IOException();
                    body.Write(chunk, 0, read);
                    remaining -= read;
                }
                return body.ToArray();
            }
        }

        /// <summary>
        /// Reads exactly one frame, with the header first so the body length is known before the
        /// body is read.
        /// </summary>
        public async Task<DataPackage> ReadMessageAsync()
        {
            byte[] header = new byte[HeaderSize];
            await CompleteBufferReadAsync(_pipe, header, _cts.Token);

            var buffLength = AnalyzeHeader(header);
            byte[] buff = await ReadBodyAsync(_pipe, buffLength, _cts.Token);

            var msgJson = Encoding.UTF8.GetString(buff);
            return JsonConvert.DeserializeObject<DataPackage>(msgJson);
        }

        /// <summary>
        /// Cancels only this connection's linked source, which stops its reads without touching the
        /// host token.
        /// </summary>
        public void Close()
        {
            if (!_cts.IsCancellationRequested)
                _cts.Cancel();
        }
    }
}
