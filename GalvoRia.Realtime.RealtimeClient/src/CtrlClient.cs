/*
 * Client side of a TCP control protocol for recording servers: it sends tagged requests, reads the
 * replies, and caches what servers report. Each request made by address opens its own connection
 * to the real-time control port. It sends a ControlHeader and an optional body, reads the reply
 * header and body, then closes the connection. Replies about configuration, server name, real-time
 * state and record state go into the shared ServerConfig and m_RecordState caches, which later
 * getters read without network calls. A separate registry keeps one LookForService per resolved
 * server address, and the stop, restart, exit and query calls all go through it under a lock.
 */
namespace GalvoRia.Realtime.RealtimeClient
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;

    using GalvoRia.Archive.BaseTypes.Enums;
    using GalvoRia.BaseClient;
    using GalvoRia.BaseClient.Enums;
    using GalvoRia.Realtime.BaseTypes;
    using GalvoRia.Realtime.BaseTypes.Enums;
    using GalvoRia.Realtime.BaseTypes.Structs;
    using GalvoRia.Realtime.RealtimeClient.Interfaces;

    #endregion


    /// <summary>
    /// Static-only facade: every member is static, so all callers in the process share its caches,
    /// the per-server user indices and the look-for-service registry.
    /// </summary>
    public class CtrlClient
    {

        public static bool Retranslator = false;

        #region Static Fields

        /// <summary>
        /// Version threshold used by IsHybrid; servers reporting this version or higher count as
        /// hybrid.
        /// </summary>
        public const byte MIN_104_VERSION = 20;

        #region Service Fields

        /// <summary>
        /// Look-for services keyed by the address that ClientService.ViaRetranslator resolves, so
        /// several servers reached through the same retranslator share one entry. Every accessor
        /// locks this dictionary except the loop condition in ExitService().
        /// </summary>
        private static Dictionary<int, LookForService> m_LookForServices = new Dictionary<int, LookForService>();
        
        /// <summary>
        /// Serverside state of RecordServices (both realtime and prerecord): m_RecordState[ipINT][camInd]
        /// </summary>
        static Dictionary<int, byte[]> m_RecordState = new Dictionary<int, byte[]>();

        /// <summary>
        /// Per-server value that SimpleRequest ORs into most outgoing tags; it is locked on itself
        /// whenever it is read there.
        /// </summary>
        static public Dictionary<int, UInt16> UserIndecies = new Dictionary<int, UInt16>();

        #endregion Fields

        #endregion Static Fields

        #region Import0 Functions

        /// <summary>
        /// Win32 call that fills the struct with the current UTC time, so CurrentDateTime works
        /// only where kernel32 is available.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetSystemTime")]
        private static extern void GetSystemTime(ref GalvoRia.Realtime.BaseTypes.Structs.SYSTEMTIME lpSystemTime);

        #endregion Import About Socket Functions
        #region Extern Service Functions

        #region SendRequest Function

        /// <summary>
        /// Builds a header addressed by a combined 16-bit camera index and hands header and body to
        /// ClientService. A null body leaves the size as ClearHeader has it, so header-only
        /// requests can pass null.
        /// </summary>
        internal static bool SendRequest(NetworkStream clientStream, UInt16 tag, UInt16 cameraIndex, byte[] request)
        {
            GalvoRia.Realtime.BaseTypes.Structs.ControlHeader header = GalvoRia.Realtime.BaseTypes.Structs.ControlHeader.ClearHeader;
            header.tag = tag;
            header.cameraIndex = cameraIndex;
            if (request != null)
                header.size = request.Length;
            return ClientService.SendRequest<GalvoRia.Realtime.BaseTypes.Structs.ControlHeader>(clientStream, header, request);
        }

        /// <summary>
        /// Same as the overload above, but the header is addressed by separate server and channel
        /// bytes instead of one 16-bit camera index.
        /// </summary>
        internal static bool SendRequest(NetworkStream clientStream, UInt16 tag, byte serverIndex, byte channelIndex, byte[] request)
        {
            GalvoRia.Realtime.BaseTypes.Structs.ControlHeader header = GalvoRia.Realtime.BaseTypes.Structs.ControlHeader.ClearHeader;
            header.tag = tag;
            header.serverIndex = serverIndex;
            header.channelIndex = channelIndex;
            if (request != null)
                header.size = request.Length;
            return ClientService.SendRequest<GalvoRia.Realtime.BaseTypes.Structs.ControlHeader>(clientStream, header, request);
        }

        #endregion SendRequest Function
        #region SimpleRequest Functions

        /// <summary>
        /// One request/response exchange on a stream the caller owns; the stream is neither opened
        /// nor closed here. On any failure the header is reset to ClearHeader and null is returned,
        /// so callers may test either header.tag or the returned array.
        /// </summary>
        public static byte[] SimpleRequest(NetworkStream clientStream, UInt16 tag, UInt16 cameraIndex, byte[] request, out GalvoRia.Realtime.BaseTypes.Structs.ControlHeader header)
        {
            header = GalvoRia.Realtime.BaseTypes.Structs.ControlHeader.ClearHeader;

            byte[] responce = null;
            bool error = false;
            try
            {
                // The bool result of the send is not checked; a failed send shows up as a failed
                // header read.
                SendRequest(clientStream, tag, cameraIndex, request);
                if (ClientService.ReadHeader<GalvoRia.Realtime.BaseTypes.Structs.ControlHeader>(clientStream, ref header))
                {
                    // A reply with size 0 is still a success: the header is kept and null is
                    // returned, which is why many callers judge success by header.tag and not by
                    // the array.
                    if (header.size > 0)
                    {
                        responce = ClientService.ReadData(clientStream, header.size);
                        error = responce == null;
                    }
                    // Only the low bytes are compared because the sent tag may carry a user index
                    // ORed in by the caller. Reply tags of 0xFC or more are accepted even when
                    // they differ. Example: sent 0x0105 and received 0x0005 passes, but received
                    // 0x0006 fails.
                    if ((byte)header.tag != (byte)tag && header.tag < 0xFC)
                        error = true;
                }
                else
                {
                    error = true;
                }
            }
            catch
            {
                error = true;
            }
            if (error)
            {
                header = GalvoRia.Realtime.BaseTypes.Structs.ControlHeader.ClearHeader;
                responce = null;
            }
            return responce;
        }

        /// <summary>
        /// Opens a fresh connection for one exchange, rewrites the camera index and tag for the
        /// target server, and always closes the stream and client in finally. A failed connect
        /// returns null with a cleared header.
        /// </summary>
        public static byte[] SimpleRequest(int ipAddress, int ControlPort, UInt16 tag, UInt16 cameraIndex, byte[] request, out GalvoRia.Realtime.BaseTypes.Structs.ControlHeader header)
        {
            byte[] responce = null;
            header = GalvoRia.Realtime.BaseTypes.Structs.ControlHeader.ClearHeader;
            TcpClient client = null;
            NetworkStream clientStream = null;
            try
            {
                client = ClientService.ConnectClient(ipAddress, ControlPort);
                if (client != null)
                {
                    clientStream = client.GetStream();
                    if (ClientService.ServerIndecies.ContainsKey(ipAddress))
                    {
                        // Keeps the low byte of the camera index and puts the server's index in
                        // the high byte. For example, camera 3 on server index 2 gives 3 + (2 <<
                        // 8) = 0x0203; any high byte the caller passed is dropped.
                        cameraIndex = (ushort)((cameraIndex & 0xFF) + (ClientService.ServerIndecies[ipAddress] << 8));
                    }
                    // Tag 203 always sends the current UTC time as its body and replaces whatever
                    // request the caller gave, so SetDateTime can pass null.
                    if (tag == 203)
                        request = CurrentDateTime();
                    // Tag 22 and tags of 206 or more go out unchanged; all other tags get the
                    // server's user index ORed in when one is registered.
                    if (tag != 22 && tag < (ushort)206)
                    {
                        lock (CtrlClient.UserIndecies)
                        {
                            if (CtrlClient.UserIndecies.ContainsKey(ipAddress))
                                tag |= CtrlClient.UserIndecies[ipAddress];
                        }
                    }
                    responce = SimpleRequest(clientStream, tag, cameraIndex, request, out header);
                }
            }
            catch
            {
                header = GalvoRia.Realtime.BaseTypes.Structs.ControlHeader.ClearHeader;
                responce = null;
            }
            finally
            {
				// Stream and client are released here on every path, including exceptions, so no
				// connection outlives the call.
				if (clientStream != null) {
					clientStream.Close ();
					clientStream.Dispose ();
					clientStream = null;
				}
				if (client != null) {
					client.Close ();
					client = null;
				}
            }

            return responce;
        }

        #endregion SimpleRequest Functions
        #region Encoder Functions

        /// <summary>
        /// Представление массива Ushort в массив Byte
        /// </summary>
        /// <param name="buf">Массив Ushort</param>
        /// <returns>Массив Byte</returns>
        internal static byte[] UshortArrayToByteArray(ushort[] buf)
        {
            // Null in gives null out; an empty array gives an empty byte array.
            if (buf == null) return null;
            int len = buf.Length;
            byte[] arBuf = new byte[2 * len];
            // Big-endian packing, high byte first: 1000 (0x03E8) becomes 0x03, 0xE8, and n values
            // always give 2n bytes.
            for (int i = 0; i < len; i++)
            {
                arBuf[2 * i] = (byte)(buf[i] >> 8);
                arBuf[2 * i + 1] = (byte)(buf[i] & 0xff);
            }
            return arBuf;
        }

        #endregion Encoder Functions

        #region Decoder Function

        /// <summary>
        /// Get current datetime (Universal time)
        /// </summary>
        /// <returns>UTC time</returns>
        internal static byte[] CurrentDateTime()
        {
            // Packs UTC time as eight big-endian ushorts, giving 16 bytes in SYSTEMTIME field
            // order (year, month, day of week, day, hour, minute, second, milliseconds). This is
            // the body SimpleRequest sends for tag 203.
            GalvoRia.Realtime.BaseTypes.Structs.SYSTEMTIME st = new GalvoRia.Realtime.BaseTypes.Structs.SYSTEMTIME();
            GetSystemTime(ref st);
            ushort[] usBuf = new ushort[8];
            usBuf[0] = st.wYear;
            usBuf[1] = st.wMonth;
            usBuf[2] = st.wDayOfWeek;
            usBuf[3] = st.wDay;
            usBuf[4] = st.wHour;
            usBuf[5] = st.wMinute;
            usBuf[6] = st.wSecond;
            usBuf[7] = st.wMilliseconds;
            return UshortArrayToByteArray(usBuf);
        }

        #endregion Decoder Function

        #endregion Extern Service Functions

        /// <summary>
        /// Returns the server's input format, asking the server only when the cache holds UNKNOWN.
        /// A successful reply is stored in ServerConfig. Before version 11 only the first byte is
        /// stored; from version 11 on the whole reply goes to SetServerConfig.
        /// </summary>
        public static InputFormat DefineConfig(int ipAddressInt)
        {
            // A cached format other than UNKNOWN is returned without any network call.
            InputFormat inputFormat = ServerConfig[ipAddressInt].InputFormat;
            if (inputFormat != InputFormat.UNKNOWN)
                return inputFormat;

            ControlHeader header;
            byte[] response = SimpleRequest(ipAddressInt, (int)ControlPort.RealTime, (ushort)Tag.Config, ControlHeader.ClientID, null, out header);
            // Both checks are needed: a matching tag with an empty body gives a null response, and
            // a mismatched tag means the request failed.
            if (header.tag == (ushort)Tag.Config && response != null)
            {
                inputFormat = (InputFormat)response[0];
                if (Version(ipAddressInt) < 11)
                {
                    ServerConfiguration.SetInputFormat(ipAddressInt, inputFormat);
                }
                else
                {
                    ServerConfiguration.SetServerConfig(ipAddressInt, response);
                }
            }
            else
                inputFormat = InputFormat.HIK;

            response = null;
            return inputFormat;
        }

        /// <summary>
        /// Cached server name, or a GetServerName request whose reply is decoded and cached. On
        /// failure String.Empty is returned and not cached, so the next call retries.
        /// </summary>
        public static string DefineServerName(int ipAddressInt)
        {
            string serverName = ServerConfig[ipAddressInt].ServerName;

            if (!String.IsNullOrEmpty(serverName))
                return serverName;

            ControlHeader header;
            byte[] response = SimpleRequest(ipAddressInt, (int)ControlPort.RealTime, (ushort)Tag.GetServerName, ControlHeader.ClientID, null, out header);
            if (header.tag == (ushort)Tag.GetServerName && response != null)
            {
                serverName = ClientService.ByteArrayToString(response);
                ServerConfiguration.SetServerName(ipAddressInt, serverName);
            }
            else
                serverName = String.Empty;

            response = null;
            return serverName;
        }

        /// <summary>
        /// Reads the cached version only. A stored 0xFF is reported as 0, so every version
        /// comparison in this class treats it as an unknown or oldest server.
        /// </summary>
        public static byte Version(int ipAddressInt)
        {
            byte serverVersion = ServerConfig[ipAddressInt].Version;
            return serverVersion == 0xFF ? (byte)0 : serverVersion;
        }

        public static bool IsHybrid(int ipAddressInt)
        {
            return Version(ipAddressInt) >= CtrlClient.MIN_104_VERSION;
        }

        /// <summary>
        /// Проверка версии регистратора
        /// </summary>
        /// <param name="ipAddress">Адрес регистратора</param>
        /// <param name="login">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        /// <returns></returns>
        public static int GetRegistratorVersion(int ipAddress, string login = null, string password = null, bool isNeedSaveVersion = false)
        {
            int version = ServerConfig[ipAddress].Version;
            if (!String.IsNullOrEmpty(login) && !String.IsNullOrEmpty(password))
            {
                // Holding this lock for the whole exchange keeps the running-services check and
                // the direct connect from interleaving with ClientService code that takes the same
                // lock.
                lock (ClientService.RunLookForServices)
                {
                    if (!((version > 0) && ClientService.RunLookForServices.ContainsKey(ipAddress)
                        && ClientService.RunLookForServices[ipAddress]))
                    {
                        using (var tcpClient = ClientService.ConnectClient(ipAddress, (int)ControlPort.RealTime))
                        {
                            if (tcpClient == null)
                            {
                                return -1;
                            }
                            ControlHeader header;
                            // Uses the stream overload, so unlike address-based requests no server
                            // index or user index is applied to this Connect request.
                            byte[] response = SimpleRequest(tcpClient.GetStream(), (ushort)Tag.Connect, ControlHeader.ClientID, ClientService.StringToByteArray(login), out header);
                            version = LookForService.CheckVersion(ipAddress, response, isNeedSaveVersion);

                            // LookForService.CheckVersion returns a negative value when it rejects
                            // the reply; that and a failed connect both become -1.
                            if (version < 0)
                            {
                                return -1; 
                            }
                        }
                    }                 
                }
            }
            return version;
        }

        public static int ChannelCount(string ipAddress, bool first = false)
        {
            return ChannelCount(ClientService.ipAddressToInt32(ipAddress), first);
        }
        /// <summary>
        /// Cached channel count. When it is 0, the server is asked for its real-time state only if
        /// first is set or the version is 1 to 5, and the state's length is used as the count.
        /// Otherwise 0 is returned, including for servers whose version is still 0.
        /// </summary>
        public static int ChannelCount(int ipAddressInt, bool first = false)
        {
            int channelCount = ServerConfig[ipAddressInt].ChannelCount;
            if (channelCount == 0)
            {
                byte serverVersion = Version(ipAddressInt);
                if (first || (serverVersion > 0 && serverVersion < 6))
                {
                    byte[] realTimeState = GetServerRealTimeState(ipAddressInt);
                    if (realTimeState != null)
                    {
                        channelCount = realTimeState.Length;
                    }
                }
            }

            return channelCount;
        }

        /// <summary>
        /// Always stores something: a failed request is cached as an empty array. After this call
        /// GetRealTimeState returns non-null, and DefineChannelFeatures then reports false for
        /// every camera.
        /// </summary>
        public static byte[] GetServerRealTimeState(int ipAddressInt)
        {
            ControlHeader header;
            byte[] response = SimpleRequest(ipAddressInt, (int)ControlPort.RealTime, (ushort)Tag.RealTimeState, ControlHeader.ClientID, null, out header);
            if (response == null)
            {
                response = new byte[0];
            }
            ServerConfiguration.SetRealTimeState(ipAddressInt, response);
            return response;
        }

        /// <summary>
        /// Cache-only lookup: null means no state has ever been stored for this server, and no
        /// request is made.
        /// </summary>
        private static byte[] GetRealTimeState(int ipAddressInt)
        {
            byte[] realTimeState = ServerConfig[ipAddressInt].RealTimeState;
            if (realTimeState != null)
            {
                return realTimeState;
            }
            return null;
        }

        /// <summary>
        /// Gives a camera's feature byte from the cached real-time state. It returns false, with
        /// state 0, when nothing is cached or the index is past the end.
        /// </summary>
        public static bool DefineChannelFeatures(int ipAddressInt, int cameraIndex, out byte state)
        {
            state = 0;
            byte[] realTimeState = GetRealTimeState(ipAddressInt);
            if (realTimeState == null || cameraIndex >= realTimeState.Length)
            {
                return false;
            }
            state = realTimeState[cameraIndex];
            // Flags that older servers cannot mean are cleared, and subtracting is safe because
            // the bit was just tested. FREE_LIVE_ACCESS is dropped below version 10 and
            // EMERGENCY_MODE below version 21.
            if (Version(ipAddressInt) < 10 && ((state & RealTime.FREE_LIVE_ACCESS) != 0))
            {
                state -= RealTime.FREE_LIVE_ACCESS;
            }
            if (Version(ipAddressInt) < 21 && ((state & RealTime.EMERGENCY_MODE) != 0))
            {
                state -= RealTime.EMERGENCY_MODE;
            }
            return true;
        }

        /// <summary>
        /// Servers of version 13 and later are asked directly. If the server is older, the request
        /// fails, or the reply cannot be parsed, one UnknownOnLineState per channel is returned, so
        /// the result is never null.
        /// </summary>
        public static OnLineState[] GetOnLineState(int ipAddressInt)
        {
            OnLineState[] onLineState = null;
            if (Version(ipAddressInt) >= 13)
            {
                ControlHeader header;
                onLineState = OnLineState.FromByteArray(
                    SimpleRequest(ipAddressInt, (int)ControlPort.RealTime, (ushort)Tag.GetOnlineState, ControlHeader.ClientID, null, out header));
            }
            if (onLineState == null)
            {
                // Through ChannelCount this fallback may itself query the real-time state for
                // servers of version 1 to 5, and it gives an empty array when the count is 0.
                int channelCount = ChannelCount(ipAddressInt);
                onLineState = new OnLineState[channelCount];
                for (int camInd = 0; camInd < channelCount; camInd++)
                {
                    onLineState[camInd] = OnLineState.UnknownOnLineState;
                }
            }
            return onLineState;
        }

        /// <summary>
        /// One name per channel reported by ChannelCount, read from a ChannelPropertySet built for
        /// each index; an empty array when the count is 0.
        /// </summary>
        public static string[] ChannelNames(int ipAddress)
        {
            int numChannels = ChannelCount(ipAddress);
            string[] names = new string[numChannels];
            for (int channelInd = 0; channelInd < numChannels; channelInd++)
            {
                ChannelPropertySet channelPropertySet = new ChannelPropertySet(ipAddress, channelInd);
                names[channelInd] = channelPropertySet.CameraName;
            }
            return names;
        }

        /// <summary>
        /// Получение типа камеры
        /// </summary>
        /// <param name="ipAddress">Адрес сервера</param>
        /// <param name="cameraIndex">Индекс камеры</param>
        /// <returns>Тип камеры PTZ/Статика</returns>
        public static ChannelType GetChannelType(int ipAddressInt, int cameraIndex)
        {
            byte state = 0;
            bool defChF = DefineChannelFeatures(ipAddressInt, cameraIndex, out state);
            return (ChannelType)((state & RealTime.IS_IP) >> 5);
        }

        /// <summary>
        /// Получение типа камеры
        /// </summary>
        /// <param name="ipAddress">Адрес сервера</param>
        /// <param name="cameraIndex">Индекс камеры</param>
        /// <returns>Тип камеры PTZ/Статика</returns>
        public static ChannelType GetChannelType(string ipAddress, int cameraIndex)
        {
            return GetChannelType(ClientService.ipAddressToInt32(ipAddress), cameraIndex);
        }

        /// <summary>
        /// Fetches every camera's record state for the server and replaces the cached byte array.
        /// It returns false, leaving any old cache in place, when the request fails.
        /// </summary>
        public static bool GetServerRecordState(int ipAddressInt)
        {
            ControlHeader header;
            byte[] response = SimpleRequest(ipAddressInt, (int)ControlPort.RealTime, (ushort)Tag.GetRecordState, ControlHeader.ClientID, null, out header);
            if (response == null)
                return false;
            lock (m_RecordState)
            {
                m_RecordState[ipAddressInt] = response;
            }
            return true;
        }

        /// <summary>
        /// Reads the cached record state without network access; an uncached server or out-of-range
        /// camera gives WorkingBrokenWrongMeasurements.
        /// </summary>
        public static ExtendedWorkState GetRecordState(int ipAddressInt, int cameraIndex)
        {
            ExtendedWorkState recordState = ExtendedWorkState.WorkingBrokenWrongMeasurements;
            lock (m_RecordState)
            {
                if (m_RecordState.ContainsKey(ipAddressInt))
                    if (cameraIndex < m_RecordState[ipAddressInt].Length)
                        recordState = (ExtendedWorkState)m_RecordState[ipAddressInt][cameraIndex];
            }
            return recordState;
        }
        /// <summary>
        /// Updates one camera's cached record state. When the server is not cached it first fetches
        /// the states while holding the lock; the Monitor lock is reentrant, so the nested lock in
        /// GetServerRecordState does not block. An index past the end is ignored.
        /// </summary>
        internal static void SetRecordState(int ipAddressInt, int cameraIndex, ExtendedWorkState state)
        {
            lock (m_RecordState)
            {
                if (m_RecordState.ContainsKey(ipAddressInt) || GetServerRecordState(ipAddressInt))
                    if (cameraIndex < m_RecordState[ipAddressInt].Length)
                        m_RecordState[ipAddressInt][cameraIndex] = (byte)state;
            }
        }
        /// <summary>
        /// Drops the server's cached record states, so GetRecordState falls back to its default and
        /// the next SetRecordState fetches fresh states.
        /// </summary>
        public static void UnknownRecordState(int ipAddressInt)
        {
            lock (m_RecordState)
            {
                if (m_RecordState.ContainsKey(ipAddressInt))
                    m_RecordState.Remove(ipAddressInt);
            }
        }

        /// <summary>
        /// Success means the reply tag equals the SetDateTime tag; the body is filled with the
        /// current UTC time by the connecting SimpleRequest when the tag is 203.
        /// </summary>
        public static bool SetDateTime(int ipAddressInt)
        {
            ControlHeader header;
            SimpleRequest(ipAddressInt, (int)ControlPort.RealTime, (ushort)Tag.SetDateTime, ControlHeader.ClientID, null, out header);

            return (header.tag == (ushort)Tag.SetDateTime);
        }

        public static bool SetDateTime(string ipAddress)
        {
            return SetDateTime(ClientService.ipAddressToInt32(ipAddress));
        }

        /// <summary>
        /// The byte camera index is widened to the low byte of the 16-bit index, and SimpleRequest
        /// adds the server index above it. The zone count is read only from a reply of exactly one
        /// byte; anything else gives -1.
        /// </summary>
        internal static int GetCountZone(int ipAddressInt, byte cameraIndex)
        {
            ControlHeader header;
            byte[] response = SimpleRequest(ipAddressInt, (int)ControlPort.RealTime, (ushort)Tag.GetCountZone, cameraIndex, null, out header);
            int count = -1;
            if (header.size == 1)
            {
                count = response[0];
            }
            response = null;
            return count;
        }

        /// <summary>
        /// The zone number goes out as a single byte, so for example 256 is sent as 0. Null is
        /// returned when the reply has no body or fails.
        /// </summary>
        internal static MotionZone GetMotionZone(int ipAddressInt, byte cameraIndex, int zoneNum)
        {
            ControlHeader header;
            byte[] request = new byte[1];
            request[0] = (byte)zoneNum;
            byte[] response = SimpleRequest(ipAddressInt, (int)ControlPort.RealTime, (ushort)Tag.GetMotionZone, cameraIndex, request, out header);
            request = null;
            MotionZone motionZone = null;
            if (response != null)
                motionZone = MotionDetection.ByteArrayToMotionZone(response);
            response = null;
            return motionZone;
        }

        /// <summary>
        /// Same tag as GetMotionZone but with no body, which asks for all zones. A failed request
        /// gives an empty array, never null.
        /// </summary>
        internal static MotionZone[] GetMotionZones(int ipAddressInt, byte cameraIndex)
        {
            ControlHeader header;
            byte[] response = SimpleRequest(ipAddressInt, (int)ControlPort.RealTime, (ushort)Tag.GetMotionZone, cameraIndex, null, out header);
            MotionZone[] mzs = new MotionZone[] { };
            if (response != null)
                mzs = MotionDetection.ByteArrayToMotionZones(response);
            response = null;
            return mzs;
        }

        internal static bool DelAllMotionZone(int ipAddressInt, byte cameraIndex)
        {
            ControlHeader header;
            SimpleRequest(ipAddressInt, (int)ControlPort.RealTime, (ushort)Tag.DelAllMotionZone, cameraIndex, null, out header);

            return (header.tag == (ushort)Tag.DelAllMotionZone);
        }

        /// <summary>
        /// Returns the single byte the server replies with, or -1 when the reply is not exactly one
        /// byte.
        /// </summary>
        internal static int SetMotionZone(int ipAddressInt, byte cameraIndex, MotionZone motionZone)
        {
            ControlHeader header;
            byte[] request = MotionDetection.MotionZoneToByteArray(motionZone);
            byte[] response = CtrlClient.SimpleRequest(ipAddressInt, (int)ControlPort.RealTime, (ushort)Tag.SetMotionZone, cameraIndex, request, out header);
            request = null;
            int count = -1;
            if (header.size == 1)
                count = response[0];
            response = null;
            return count;
        }

        /// <summary>
        /// Succeeds only if the one-byte reply equals the number of zones sent. For example,
        /// sending 3 zones needs a reply of 3, so more than 255 zones can never be confirmed.
        /// </summary>
        internal static bool SetMotionZones(int ipAddressInt, byte cameraIndex, MotionZone[] motionZones)
        {
            ControlHeader header;
            byte[] request = MotionDetection.MotionZonesToByteArray(motionZones);
            byte[] response = CtrlClient.SimpleRequest(ipAddressInt, (int)ControlPort.RealTime, (ushort)Tag.SetMotionZone, cameraIndex, request, out header);
            request = null;
            bool success = header.size == 1 && response[0] == motionZones.Length;
            response = null;
            return success;
        }

        /// <summary>
        /// A reply of exactly one byte is cast to WorkState; any other size gives
        /// WorkingBrokenWrongState.
        /// </summary>
        public static WorkState GetDetectorState(int ipAddress, byte cameraIndex)
        {
            ControlHeader header;
            byte[] response = SimpleRequest(ipAddress, (int)ControlPort.RealTime, (ushort)Tag.GetDetectorState, cameraIndex, null, out header);
            WorkState detectorState = GalvoRia.Archive.BaseTypes.Enums.WorkState.WorkingBrokenWrongState;
            if (header.size == 1)
                detectorState = (WorkState)response[0];
            response = null;
            return detectorState;
        }

        /// <summary>
        /// Загрузить сохранённую конфигурацию в канал камеры
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="cameraIndex"></param>
        /// <returns></returns>
        public static bool LoadAllSettingsCam(int ipAddress, byte cameraIndex)
        {
            ControlHeader header;
            SimpleRequest(ipAddress, (int)ControlPort.RealTime, (ushort)Tag.LoadAllSettingsCam, cameraIndex, null, out header);

            return (header.tag == (ushort)Tag.LoadAllSettingsCam);
        }

        /// <summary>
        /// Сохранить конфигурацию канала камеры
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="cameraIndex"></param>
        /// <returns></returns>
        public static bool SaveAllSettingsCam(int ipAddress, byte cameraIndex)
        {
            ControlHeader header;
            SimpleRequest(ipAddress, (int)ControlPort.RealTime, (ushort)Tag.SaveAllSettingsCam, cameraIndex, null, out header);
            return (header.tag == (ushort)Tag.SaveAllSettingsCam);
        }

        /// <summary>
        /// Сохранить конфигурации всех каналов камеры
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="cameraIndex"></param>
        /// <returns></returns>
        public static bool SaveAllSettingsAllCam(int ipAddress, byte cameraIndex, byte[] nChannels)
        {
            ControlHeader header;
            SimpleRequest(ipAddress, (int)ControlPort.RealTime, (ushort)Tag.SaveAllSettingsAllCam, cameraIndex, nChannels, out header);
            return (header.tag == (ushort)Tag.SaveAllSettingsAllCam);
        }

        /// <summary>
        /// Stop all server probing services
        /// </summary>
        public static void StopService()
        {
            //Terminate all services which are Probing for servers/cameras
            lock (m_LookForServices)
            {
                // Only flags each registered service as stopped; nothing is removed, so
                // RestartService can clear the same flags later.
                foreach (LookForService lookForServiceItem in m_LookForServices.Values)
                {
                    lookForServiceItem.isStopped = true;
                }
            }
        }

        public static void RestartService()
        {
            lock (m_LookForServices)
            {
                foreach (LookForService lookForServiceItem in m_LookForServices.Values)
                {
                    lookForServiceItem.isStopped = false;
                }
            }
        }

        /// <summary>
        /// Tells ClientService to stop the server's look-for service before the entry is removed
        /// from the registry. An address that is not registered only triggers the ClientService
        /// call.
        /// </summary>
        public static void ExitService(int ipAddressInt)
        {
            GalvoRia.BaseClient.ClientService.StopLookForService(ipAddressInt);
            lock (m_LookForServices)
            {
                if (m_LookForServices.ContainsKey(ipAddressInt))
                {
                    m_LookForServices[ipAddressInt] = null;
                    m_LookForServices.Remove(ipAddressInt);
                }
            }
        }

        /// <summary>
        /// Empties the registry one key at a time; each ExitService call removes that key, so the
        /// loop ends when no services remain.
        /// </summary>
        public static void ExitService()
        {
            while (m_LookForServices.Count > 0)
            {
                ExitService(m_LookForServices.Keys.First());
            }
        }

        /// <summary>
        /// Sets a static flag on LookForService, so the setting applies to every service, existing
        /// or created later.
        /// </summary>
        public static void SetCheckWriter(bool CheckWriter)
        {
            LookForService.CheckWriter = CheckWriter;
        }

        /// <summary>
        /// The address is resolved through any retranslator first. If a service exists for that
        /// address, the camera is handed to it and false is returned. A new service is created,
        /// returning true, only for spy requests or a negative camera index. Otherwise nothing
        /// happens and false is returned.
        /// </summary>
        public static bool LookForCamera(IRealTimeControl RealTimeControl, int ipAddress, int cameraIndex, string Login, string Password, bool Spy)
        {
            int anotherAddress;
            ClientService.ViaRetranslator(ipAddress, out anotherAddress);

            LookForService lookForService = null;
            lock (m_LookForServices)
            {
                if (m_LookForServices.ContainsKey(anotherAddress))
                {
                    lookForService = m_LookForServices[anotherAddress];
                    lookForService.LookForCamera(RealTimeControl, ipAddress, (byte)cameraIndex, Spy);
                    return false;
                }
                else if (Spy || cameraIndex < 0)
                {
                    // A negative camera index is cast to byte here, so -1 from LookForServer
                    // reaches LookForService as 255.
                    lookForService = new LookForService(RealTimeControl, ipAddress, (byte)cameraIndex, Login, Spy, anotherAddress);
                    m_LookForServices.Add(anotherAddress, lookForService);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Server-level lookup: camera index -1 lets LookForCamera create a service when none
        /// exists for the resolved address.
        /// </summary>
        public static void LookForServer(IRealTimeControl RealTimeControl, int ipAddress, string Login, string Password)
        {
            LookForCamera(RealTimeControl, ipAddress, -1, Login, Password, false);
        }

        /// <summary>
        /// Forwards the login only to an already registered service; without one the call does
        /// nothing.
        /// </summary>
        public static void SetLogin(int ipAddress, string Login)
        {
            int anotherAddress;
            ClientService.ViaRetranslator(ipAddress, out anotherAddress);

            lock (m_LookForServices)
            {
                if (m_LookForServices.ContainsKey(anotherAddress))
                {
                    m_LookForServices[anotherAddress].SetLogin(Login);
                }
            }
        }

        /// <summary>
        /// True when no service is registered or the registered service's Age is below 20000; false
        /// only for an older, registered service.
        /// </summary>
        public static bool TooEarly(int ipAddress)
        {
            int anotherAddress;
            ClientService.ViaRetranslator(ipAddress, out anotherAddress);

            lock (m_LookForServices)
            {
                if (m_LookForServices.ContainsKey(anotherAddress))
                {
                    LookForService lfs = m_LookForServices[anotherAddress];
                    return lfs.Age < 20000;
                }
            }
            return true;
        }

        /// <summary>
        /// Asks the shared service about the original address, not the resolved one, so each server
        /// behind a retranslator reports on its own; false when no service exists.
        /// </summary>
        public static bool Connected(int ipAddress)
        {
            int anotherAddress;
            ClientService.ViaRetranslator(ipAddress, out anotherAddress);

            lock (m_LookForServices)
            {
                if (m_LookForServices.ContainsKey(anotherAddress))
                {
                    LookForService lfs = m_LookForServices[anotherAddress];
                    return lfs.serverConnected(ipAddress);
                }
            }
            return false;
        }

        /// <summary>
        /// Parses a reply of an Int32 count followed by that many Int32 addresses, read
        /// little-endian by BinaryReader, then registers them via SetRetranslator. Any failure,
        /// including a bad count, is swallowed and gives an empty array.
        /// </summary>
        public static int[] GetRetranlatorInfo(string ip)
        {
            int intIP = ClientService.ipAddressToInt32(ip);
            int[] ips = new int[] { };
            ControlHeader header;
            byte[] bytes = SimpleRequest(intIP, (int)ControlPort.RealTime, (ushort)Tag.GetRetranlatorInfo, ControlHeader.ClientID, null, out header);
            if (bytes != null)
            {
                try
                {
                    using (MemoryStream ms = new MemoryStream(bytes))
                    {
                        var br = new BinaryReader(ms);
                        int retranslatorsCount = br.ReadInt32();
                        // The count must fit in the remaining bytes. For example, a 12-byte reply
                        // has 8 bytes left after the count, so at most 2 addresses are allowed and
                        // a larger count throws.
                        if (retranslatorsCount < 0 || retranslatorsCount > (ms.Length - ms.Position) / sizeof(int))
                            throw new InvalidDataException();
                        ips = new int[retranslatorsCount];
                        for (int i = 0; i < retranslatorsCount; i++)
                        {
                            ips[i] = br.ReadInt32();
                        }
                    }
                    ClientService.SetRetranslator(ips, intIP);
                }
                catch { }
                bytes = null;
            }
            return ips;
        }

        #region Passes ServerConfigurationInfo

        /// <summary>
        /// Shared per-server cache indexed by integer address; the Define*, Version, ChannelCount
        /// and real-time state methods read it first and write replies back into it.
        /// </summary>
        public static ServerConfiguration ServerConfig = new ServerConfiguration();

        #endregion
    }
}
