/*
 * Frames UTF-8 strings for a pipe stream. Each frame is an 8-byte header whose first four bytes
 * are zero and whose last four hold the payload length in bytes, followed by the payload. Pack and
 * UnPack convert between a string and one whole frame. WriteMessage sends a packed frame
 * synchronously, and ReadMessageAsync reads exactly one header and then exactly the announced
 * number of body bytes. Reads use a cancellation source linked to the token given at construction,
 * so either that token or Close can stop them.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Universal.BaseTypes.Enums;

namespace UniversalClient.Messages.Pipes
{
    /// <summary>
    /// Инкапсюлирует PipeStream: упаковку, чтение и запись сообщений
    /// </summary>
    internal class PipeConnection
    {
        /// <summary>
        /// The wire format depends on this size: AnalyzeHeader reads the length at offset 4, and
        /// every reader pulls exactly this many bytes before the body.
        /// </summary>
        public static readonly int HeaderSize = 8;

        private readonly PipeStream _pipe;
        private readonly CancellationTokenSource _cts;

        /// <summary>
        /// Упаковка блока данных (1е 4 байта нули, вторые 4 - длина полезной нагрузки)
        /// </summary>
        /// <param name="data">строка (сериализация)</param>
        /// <returns></returns>
        public static byte[] Pack(string data)
        {
            // A null string becomes a header-only frame of eight zero bytes, which reads back as
            // an empty string with payload length 0.
            if (data == null)
            {
                return new byte[HeaderSize];
            }

            using (var ms = new MemoryStream())
            {
                ms.Write(new byte[HeaderSize], 0, HeaderSize); // выделяем место под заголовок

                var payload = Encoding.UTF8.GetBytes(data);
                ms.Write(payload, 0, payload.Length); // кладем полезную нагрузку

                ms.Position = 0;
                var buff = ms.ToArray();

                Buffer.BlockCopy(BitConverter.GetBytes(0u), 0, buff, 0, 4); // 1e 4 байта записываем нули
                // The length counts UTF-8 bytes, not characters. Example: "abc" packs to 11 bytes,
                // so 11 - 8 = 3 goes into the second half of the header, while each Cyrillic
                // letter adds two bytes. BitConverter writes the integer in the machine's byte
                // order.
                Buffer.BlockCopy(BitConverter.GetBytes(buff.Length - HeaderSize), 0, buff, 4, 4); // 2е 4 байта записываем длину полезной нагрузки

                return buff;
            }
        }

        /// <summary>
        /// Copies the first eight bytes, validates them, and throws IOException when the declared
        /// length is larger than the bytes that follow the header. Bytes beyond the declared length
        /// are ignored.
        /// </summary>
        public static string UnPack(byte[] data)
        {
            var header = new byte[HeaderSize];
            for (var i = 0; i < header.Length; i++)
            {
                header[i] = data[i];
            }
            var length = AnalyzeHeader(header);
            if (length > data.Length - HeaderSize)
            {
                throw new IOException();
            }
            var messge = new byte[length];
            for (var i = 0; i < messge.Length; i++)
            {
                messge[i] = data[HeaderSize + i];
            }

            return Encoding.UTF8.GetString(messge);
        }

        public PipeConnection(PipeStream pipe, CancellationToken token)
        {
            _pipe = pipe;
            // Linking lets Close cancel this connection's reads without touching the host's token,
            // while cancelling the host token still reaches this connection.
            _cts = CancellationTokenSource.CreateLinkedTokenSource(token);
        }

        /// <summary>
        /// Задает тип драйвера, к которому относится соединение
        /// </summary>
        /// <param name="driver"></param>
        public void SetDriverType(DriverType driver)
        {
            Driver = driver;
        }

        /// <summary>
        /// Stays at the enum default until SetDriverType is called after the first message.
        /// PipeHost uses it as the key when adding or removing this connection.
        /// </summary>
        public DriverType Driver { get; private set; }

        /// <summary>
        /// Синхронная отправка сообщений
        /// </summary>
        /// <param name="msg"></param>
        public void WriteMessage(string msg)
        {
            var packet = Pack(msg);
            // Writes the whole frame in one call on the caller's thread, with no locking here.
            // PipeHost calls this while it holds its connection lock.
            _pipe.Write(packet, 0, packet.Length);
        }

        /// <summary>
        /// Throws ArgumentException for an array of the wrong size, and IOException when the first
        /// four bytes are not zero or the length is negative. A negative length appears when the
        /// top bit of the length field is set.
        /// </summary>
        private static int AnalyzeHeader(byte[] header)
        {
            if (header.Length != HeaderSize)
            {
                throw new ArgumentException();
            }

            // нули должны быть вначале
            if (BitConverter.ToInt32(header, 0) != 0)
            {
                throw new IOException();
            }

            var length = BitConverter.ToInt32(header, 4);
            if (length < 0)
            {
                throw new IOException();
            }
            return length;
        }

        /// <summary>
        /// Asks for no more than the bytes still missing, so bytes of the next frame are never
        /// consumed. A zero-byte read means the stream ended and becomes IOException. Example with
        /// full reads: a length of 20000 is read as 8192, 8192, then 3616. A length of 0 skips the
        /// loop and returns an empty array.
        /// </summary>
        private static async Task<byte[]> ReadBodyAsync(Stream pipe, int length, CancellationToken token)
        {
            var chunk = new byte[Math.Min(length, 8192)];
            using (var body = new MemoryStream())
            {
                while (body.Length < length)
                {
                    token.ThrowIfCancellationRequested();
                    var res = await pipe.ReadAsync(chunk, 0, (int)Math.Min(chunk.Length, length - body.Length), token);
                    if (res == 0)
                    {
                        throw new IOException();
                    }
                    body.Write(chunk, 0, res);
                }
                return body.ToArray();
            }
        }

        /// <summary>
        /// Loops because ReadAsync may return fewer bytes than requested. Used for the fixed-size
        /// header, so the whole header is present before it is parsed.
        /// </summary>
        private static async Task CompleteBufferReadAsync(Stream pipe, byte[] buffer, CancellationToken token)
        {
            var readed = 0;
            while (readed != buffer.Length)
            {
                token.ThrowIfCancellationRequested();
                var res = await pipe.ReadAsync(buffer, readed, buffer.Length - readed, token);
                if (res == 0)
                {
                    throw new IOException();
                }
                readed += res;
            }
        }

        public async Task<string> ReadMessageAsync()
        {
            var header = new byte[HeaderSize];
            await CompleteBufferReadAsync(_pipe, header, _cts.Token);

            var length = AnalyzeHeader(header);

            var body = await ReadBodyAsync(_pipe, length, _cts.Token);
            return Encoding.UTF8.GetString(body);
        }

        public void Close()
        {
            // Only cancels the linked source, which stops this connection's reads at their next
            // cancellation check. The PipeStream itself is left as it is.
            if (!_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }
        }
    }
}
