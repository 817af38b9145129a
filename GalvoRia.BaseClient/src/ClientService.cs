/*
 * Static helpers that route client connections through retranslators and move data over TCP
 * streams. Retranslators maps each server address, an IPv4 address packed into an int, to the
 * address used to reach it, and ServerIndecies maps it to its position in the list last given.
 * SetRetranslator fills both, and ConnectClient and ViaRetranslator read them under a lock on
 * Retranslators. The rest serialises strings and marshaled structures, and reads or writes them on
 * a NetworkStream as a fixed-size header structure followed by an optional payload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using GalvoRia.BaseClient.Enums;

namespace GalvoRia.BaseClient
{
    /// <summary>
    /// Вспомогательный класс для подключение к серверам
    /// </summary>
    public class ClientService
    {
        public const UInt16 NOTHING = 0xFFFF;

        /// <summary>
        /// Выбирет ретранслятор к данному серверу. 
        /// Используется лишь клиентом.
        /// </summary>
        /// <param name="Servers">Список серверов</param>
        /// <param name="Retranslator">Перетранслятор к этим серверам</param>
        public static void SetRetranslator(int[] Servers, int Retranslator)
        {
            // Both dictionaries are changed under the Retranslators lock, which ConnectClient and
            // ViaRetranslator also take.
            lock (Retranslators)
            {
                // Servers this retranslator served before but missing from the new list lose their
                // mapping and their index; the retranslator's own entry is kept even when it is
                // not listed. Example: with 2 and 3 mapped to 9 and a new list {3, 4}, server 2 is
                // removed, 3 stays and 4 is added.
                List<int> serversRetranslated = Retranslators.Where(c => c.Value == Retranslator).Select(c => c.Key).ToList();
                foreach (int server in serversRetranslated)
                    if (server != Retranslator && !Servers.Contains(server))
                    {
                        Retranslators.Remove(server);
                        if (ServerIndecies.ContainsKey(server))
                        {
                            ServerIndecies.Remove(server);
                        }
                    }
                // Each listed server is mapped to Retranslator, taking it from any other
                // retranslator, and its index becomes its position in the array, so the first
                // server gets 0.
                for (byte i = 0; i < Servers.Length; i++)
                {
                    int server = Servers[i];
                    if (!Retranslators.ContainsKey(server))
                    {
                        Retranslators.Add(server, Retranslator);
                    }else if (Retranslators[server] != Retranslator)
                    {
                        Retranslators[server] = Retranslator;
                    }
                    if (!ServerIndecies.ContainsKey(server))
                    {
                        ServerIndecies.Add(server, i);
                    }
                    else if (ServerIndecies[server] != i)
                    {
                        ServerIndecies[server] = i;
                    }
                }
            }
        }
        /// <summary>
        /// Registers a server as its own retranslator, but only when it has no mapping yet; an
        /// existing mapping to another retranslator is left unchanged.
        /// </summary>
        public static void SetRetranslator(int Server)
        {
            lock (Retranslators)
            {
                if (!Retranslators.ContainsKey(Server))
                {
                    Retranslators.Add(Server, Server);
                }
            }
        }
        /// <summary>
        /// Для заданного сервера возвращает его реальный адрес и признак того, 
        /// что сервер доступен через перетранслятор
        /// </summary>
        /// <param name="ipAddressInt">Запрашиваемый сервер</param>
        /// <param name="accessIpAddress">Адрес перетранслятора, если возвращается true и же адрес, что и был получен, если перетранслятор не найден</param>
        /// <returns>Признак того, что сервер доступен через перетранслятор</returns>
        public static bool ViaRetranslator(int ipAddressInt, out int accessIpAddress)
        {
            lock (Retranslators)
            {
                // Returns true for any mapped server, including one mapped to itself, in which
                // case accessIpAddress equals the input.
                if (Retranslators.ContainsKey(ipAddressInt))
                {
                    accessIpAddress = Retranslators[ipAddressInt];
                    return true;
                }
                accessIpAddress = ipAddressInt;
                return false;
            }
        }
        /// <summary>
        /// Возвращает индекс Сервера
        /// </summary>
        public static byte ServerIndexByAddress(int ipAddressInt)
        {
            // Unknown addresses give 0, the same index as the first server of a list, so the
            // result alone does not tell the two apart.
            byte result = 0;
            if (ServerIndecies.ContainsKey(ipAddressInt))
            {
                result = ServerIndecies[ipAddressInt];
            }
            return result;
        }
        /// <summary>
        /// Включает запрос на Поиск Сервиса
        /// </summary>
        /// <param name="ipAddressInt">Сервис</param>
        public static void RunLookForService(int ipAddressInt)
        {
            // Sets the flag for this address to true and creates the entry on first use.
            lock (RunLookForServices)
            {
                if (RunLookForServices.ContainsKey(ipAddressInt))
                    RunLookForServices[ipAddressInt] = true;
                else
                    RunLookForServices.Add(ipAddressInt, true);
            }
        }
        /// <summary>
        /// Отключает запрос на Поиск Сервиса
        /// </summary>
        /// <param name="ipAddressInt">Сервис</param>
        public static void StopLookForService(int ipAddressInt)
        {
            lock (RunLookForServices)
            {
                // Only an address already present is cleared; an unknown address adds no entry.
                if (RunLookForServices.ContainsKey(ipAddressInt))
                    RunLookForServices[ipAddressInt] = false;
            }
        }
        /// <summary>
        /// Loopback in the same packed form that ipAddressToInt32 gives, so it compares equal to
        /// other packed addresses.
        /// </summary>
        public static int LocalIP = ipAddressToInt32("127.0.0.1");
        public static Dictionary<int, bool> RunLookForServices = new Dictionary<int, bool>();
        /// <summary>
        /// Ретрансляторы (Для кого и кем)
        /// </summary>
        public static Dictionary<int, int> Retranslators = new Dictionary<int, int>();
        /// <summary>
        /// Для всех Ip и их номер
        /// </summary>
        public static Dictionary<int, byte> ServerIndecies = new Dictionary<int, byte>();
        public static int ipAddressToInt32(string ipAddress)
        {
            // BitConverter reads the four address bytes in the machine's byte order, and
            // Int32ToIPAddress writes them back the same way, so the two functions invert each
            // other on the same machine. Parse throws on text that is not an address, and for an
            // IPv6 address only the first four of its bytes are read.
            return BitConverter.ToInt32(IPAddress.Parse(ipAddress).GetAddressBytes(), 0);
        }
        public static string Int32ToIPAddress(int ipAddressInt)
        {
            IPAddress ipAddress = new IPAddress(BitConverter.GetBytes(ipAddressInt));
            return ipAddress.ToString();
        }
        public static byte[] StringToByteArray(string name)
        {
            byte[] result = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(memoryStream);
                // BinaryWriter writes the length as a 7-bit encoded prefix followed by the UTF-8
                // bytes, so "abc" becomes four bytes: 3, then a, b, c. A null name makes Write
                // throw.
                writer.Write(name);
                result = memoryStream.ToArray();
            }
            return result;
        }
        public static string ByteArrayToString(byte[] buf)
        {
            string result = null;
            try
            {
                using (MemoryStream memoryStream = new MemoryStream(buf))
                {
                    BinaryReader reader = new BinaryReader(memoryStream);
                    // Reads one length-prefixed string as written by StringToByteArray; a null
                    // buffer, a short buffer or bad data makes the result null instead of
                    // throwing.
                    result = reader.ReadString();
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }
        public static string[] ByteArrayToStringArray(byte[] buf)
        {
            string[] result = null;
            if (buf != null)
                try
                {
                    using (MemoryStream memoryStream = new MemoryStream(buf))
                    {
                        BinaryReader reader = new BinaryReader(memoryStream);
                        // The layout is a 4-byte little-endian count followed by that many
                        // length-prefixed strings; a negative count gives an empty array.
                        int n = reader.ReadInt32();
                        if (n < 0) n = 0;
                        // Every string needs at least one prefix byte, so a count larger than the
                        // remaining bytes cannot be valid and is rejected before the array is
                        // allocated; for a 12-byte buffer, counts up to 8 pass this check.
                        if (n > memoryStream.Length - memoryStream.Position)
                            throw new EndOfStreamException();
                        result = new string[n];
                        for (int i = 0; i < n; i++)
                            result[i] = reader.ReadString();
                    }
                }
                catch
                {
                    result = null;
                }
            return result;
        }
        public static byte[] StructureToByteArray<T>(T obj) where T : struct
        {
            // The bytes follow the structure's marshaled size and field layout, which can differ
            // from its managed layout; they pass through unmanaged memory because Marshal copies
            // only between managed arrays and pointers.
            int len = Marshal.SizeOf(obj);

            byte[] arr = new byte[len];

            IntPtr ptr = Marshal.AllocHGlobal(len);

            Marshal.StructureToPtr(obj, ptr, true);

            Marshal.Copy(ptr, arr, 0, len);

            Marshal.FreeHGlobal(ptr);

            return arr;
        }

        public static void ByteArrayToStructure<T>(byte[] bytearray, ref T obj) where T : struct
        {
            int len = Marshal.SizeOf(obj);
            IntPtr i = Marshal.AllocHGlobal(len);
            // The array must hold at least the marshaled size of T, otherwise Copy throws; any
            // extra bytes are ignored.
            Marshal.Copy(bytearray, 0, i, len);
            obj = (T)Marshal.PtrToStructure(i, obj.GetType());
            Marshal.FreeHGlobal(i);
        }
        public static TcpClient ConnectClient(int ipAddress, int ControlPort)
        {
            lock (Retranslators)
            {
                // A server reached through a retranslator is dialed at the retranslator's address
                // on the next port, matching paired ControlPort values such as 4500 and 4501; this
                // also applies to a server mapped to itself.
                if (Retranslators.ContainsKey(ipAddress))
                {
                    ipAddress = Retranslators[ipAddress];
                    ControlPort++;
                }
            }

            BaseClient baseClient = new BaseClient(Int32ToIPAddress(ipAddress), ControlPort);

            // Waits at most five seconds; the event is set only on a successful connect, so a
            // failed attempt waits the full timeout and then finds Connected false.
            baseClient.ConnectionDone.WaitOne(5000);

            TcpClient result = null;
            // On success the client goes to the caller with a 10 s receive timeout and a 3 s send
            // timeout. Dispose below closes the socket only when it is not connected, so the
            // returned client stays open and the caller owns it. On failure null is returned.
            if (baseClient.client.Connected)
            {
                result = baseClient.client;
                result.ReceiveTimeout = 10000;
                result.SendTimeout = 3000;
            }
            baseClient.Dispose();
            baseClient = null;
            return result;
        }
        public static byte[] ReadData(NetworkStream clientStream, int size)
        {
            byte[] buffer = new byte[size];
            int offset = 0;
            // Keeps reading until size bytes have arrived, since one Read may return fewer; for
            // size 8, reads of 5 and then 3 fill the buffer. A read error or end of stream (Read
            // returning 0) stops the loop, and any shortfall makes the whole result null.
            while (size > 0)
            {
                int readed = 0;
                try
                {
                    readed = clientStream.Read(buffer, offset, size);
                }
                catch
                {
                    break;
                }
                if (readed == 0)
                {
                    break;
                }
                offset += readed;
                size -= readed;
            }
            if (size > 0)
                buffer = null;
            return buffer;
        }
        public static bool ReadHeader<T>(NetworkStream clientStream, ref T header) where T : struct
        {
            // Reads exactly the marshaled size of T; on a short read it returns false and header
            // keeps its previous value.
            int size = Marshal.SizeOf(header);
            byte[] buffer = ReadData(clientStream, size);
            if (buffer != null)
            {
                ByteArrayToStructure(buffer, ref header);
                return true;
            }
            return false;
        }
        public static bool SendRequest<T>(NetworkStream clientStream, T header, byte[] request) where T : struct
        {
            // Sends the header's marshaled bytes, then the optional payload, flushing once. Any
            // write error, such as a send timeout, returns false, and part of the message may
            // already have been sent.
            byte[] pack = StructureToByteArray(header);
            try
            {
                clientStream.Write(pack, 0, Marshal.SizeOf(header));
                if (request != null)
                    clientStream.Write(request, 0, request.Length);
                clientStream.Flush();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
