/*
 * Keeps a control connection to one access address alive on a background thread, tells the server
 * which cameras to watch and turns its event messages into IRealTimeControl callbacks. The
 * LookForService constructor registers a first camera and starts LookForServer, which loops while
 * ClientService.RunLookForServices[accessIpAddress] is true. Each pass it connects and identifies
 * if needed, stores the server configuration, sends LOOK_FOR_CAMERA for every ServerUnit whose
 * changeCameras flag is set, then reads the headers already waiting and dispatches them by tag.
 * ServerUnit holds one server's index, address, spied cameras and cached camera names, keyed by
 * server index in ServerUnits, which is read and changed under a lock. ServerConfiguration is a
 * static per-address table of ServerConfig values that the loop fills from identify replies and
 * events.
 */
using GalvoRia.Realtime.BaseTypes;
using GalvoRia.Realtime.BaseTypes.Enums;
using GalvoRia.Realtime.BaseTypes.Structs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using GalvoRia.Realtime.RealtimeClient.Interfaces;
using GalvoRia.Realtime.RealtimeClient.Structs;

namespace GalvoRia.Realtime.RealtimeClient
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Net.Sockets;
    using GalvoRia.BaseClient;
    using GalvoRia.BaseClient.Enums;
    using GalvoRia.Realtime.BaseTypes.Structs;
    using GalvoRia.Realtime.BaseTypes.Enums;
    using System.Linq;
    using GalvoRia.Realtime.BaseTypes;
    using System.IO;
    using GalvoRia.Realtime.RealtimeClient.Interfaces;
    using GalvoRia.Realtime.RealtimeClient.Structs;
    using System.Runtime.InteropServices;
    using GalvoRia.Rtp;
    using GalvoRia.Archive.BaseTypes.Enums;

    /// <summary>
    /// Owns the control connection, its reader thread and the ServerUnits that receive the decoded
    /// events; callers add or change watched cameras through LookForCamera while the thread runs.
    /// </summary>
    class LookForService
    {
		/// <summary>
		/// Shared by all instances; when false, archive-state and beep record-state messages are
		/// not applied and the 30 second record-state check never runs.
		/// </summary>
		public static bool CheckWriter = false;
        int accessIpAddress;
        Thread LookForThread;
        /// <summary>
        /// Set from byte 17 of the identify reply; when true the server index in each header picks
        /// which ServerUnit an event belongs to.
        /// </summary>
        bool Retranslator = false;
        bool Connected = false;
        /// <summary>
        /// Passed to RtpClient.add_user and remove_user; nothing shown here ever changes it from 0.
        /// </summary>
        static int server_inx = 0;
        /// <summary>
        /// While true, video start, restart, time change and periodic callbacks are held back, but
        /// messages are still read and configuration is still stored.
        /// </summary>
        internal bool isStopped = false;

        /// <summary>
        /// Written on each reconnect and shared with ServerUnit.LookForRequest, which writes its
        /// requests to the same stream.
        /// </summary>
        NetworkStream clientStream = null;

        internal LookForService(
            IRealTimeControl RealTimeControl, 
            int ip, 
            byte cameraIndex,
            string Login,
            bool Spy,
            int accessIpAddress
            )
        {
            // Runs before the thread starts, because LookForServer exits at once if
            // RunLookForServices[accessIpAddress] is not true on its first check.
            ClientService.RunLookForService(accessIpAddress);

            this.accessIpAddress = accessIpAddress;
            // The login must be set before the thread starts, since the IDENTIFY request sends id
            // as its payload.
            SetLogin(Login);
            LookForCamera(RealTimeControl, ip, cameraIndex, Spy);

            // The thread runs LookForServer until the run flag for this access address is cleared.
            LookForThread = new Thread(new ThreadStart(LookForServer));
            LookForThread.Start();
        }

        /// <summary>
        /// Milliseconds since this instance was created, taken from the same Environment.TickCount
        /// clock as birth.
        /// </summary>
        internal int Age
        {
            get
            {
                return Environment.TickCount - birth;
            }
        }

        /// <summary>
        /// Keyed by server index; a direct server is kept at the key ServerIndexByAddress gives,
        /// while a retranslator's units are re-keyed by their position in the retranslator's
        /// address list.
        /// </summary>
        Dictionary<byte, ServerUnit> ServerUnits = new Dictionary<byte, ServerUnit>();

        byte[] id = null;
        internal void SetLogin(string Login) 
        {
            id = ClientService.StringToByteArray(Login);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so birth holds the creation tick.
        /// </summary>
        int birth = Environment.TickCount;

        /// <summary>
        /// Adds a camera to an existing unit for this server, or creates the unit; a new ServerUnit
        /// starts with changeCameras true, so the next pass of the loop sends its camera list.
        /// </summary>
        internal void LookForCamera(
            IRealTimeControl RealTimeControl, 
            int ip, 
            byte cameraIndex,
            bool Spy
            )
        {
            byte serverIndex = ClientService.ServerIndexByAddress(ip);
            lock (ServerUnits)
            {
                if (ServerUnits.ContainsKey(serverIndex))
                {
                    ServerUnits[serverIndex].LookForCamera(cameraIndex, Spy);
                }
                else
                {
                    ServerUnits.Add(serverIndex, new ServerUnit(serverIndex, RealTimeControl, ip, cameraIndex, Spy));
                }
            }
        }

        /// <summary>
        /// Returns false while the link is down, true for any address on a direct link, and for a
        /// retranslator only when a unit exists at that server index and reports a known input
        /// format.
        /// </summary>
        internal bool serverConnected(int ip)
        {
            bool serverConnected = false;
            if (Connected)
            {
                if (Retranslator)
                {
                    byte serverIndex = ClientService.ServerIndexByAddress(ip);
                    lock (ServerUnits)
                    {
                        serverConnected = ServerUnits.ContainsKey(serverIndex) && ServerUnits[serverIndex].Connected;
                    }
                }
                else
                {
                    serverConnected = true;
                }
            }
            return serverConnected;
        }

        /// <summary>
        /// Returns -1 for a null reply or one shorter than 16 bytes, 0 for exactly 16 bytes and
        /// byte 16 otherwise; for example a 20 byte reply whose byte 16 is 21 gives 21. Saving the
        /// version also clears the stored name, channel count and real-time state through
        /// SetVersion.
        /// </summary>
        internal static int CheckVersion(int ipInt, byte[] buf, bool isNeedSaveVersion)
        {
            if (buf == null) return -1;
            int len = buf.Length;
            if (len < 16) return -1;

            byte Version = 0;
            if (len > 16)
            {
                Version = buf[16];
            }
            if (isNeedSaveVersion)
            {
                ServerConfiguration.SetVersion(ipInt, Version);
            }
            return Version;
        }

        /// <summary>
        /// Rejects a header whose size does not fit its tag, which makes the loop drop the
        /// connection. Motion and alarm payloads must be whole 16 byte rectangles, so 48 bytes
        /// means three; tags not listed only need a size under 1048576 bytes.
        /// </summary>
        bool ValidHeader(ControlHeader header)
        {
            switch ((Tag)header.tag)
            {
                case Tag.SendDateTime:
                    return header.size == sizeof(Int64);

                case Tag.ArchiveStateOn:
                case Tag.ArchiveStateOff:
                case Tag.NewCameraName:
                    return header.size == 0;

                case Tag.Beep:
                case Tag.VideoSignalOff:
                case Tag.VideoSignalOn:
                    return header.size <= 1;

                case Tag.MotionDetect:
                case Tag.AlarmMotionDetect:
                case Tag.AlarmDetect:
                    return header.size >= 16 && header.size % 16 == 0;

                case Tag.NewState:
                    return header.size == 1;
            }

            return header.size < 1048576;
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate and call into units while
        /// other threads add or remove entries.
        /// </summary>
        List<ServerUnit> ServerList
        {
            get
            {
                lock (ServerUnits)
                {
                    List<ServerUnit> list = new List<ServerUnit>(ServerUnits.Select(c => c.Value));
                    return list;
                }
            }
        }

        /// <summary>
        /// Applies a retranslator's server list: stores each server's config, drops units whose
        /// address is no longer listed and re-keys units whose address moved to another position. A
        /// payload that RetranslatorConfig cannot parse is ignored and nothing changes.
        /// </summary>
        void ApplyNewRetranslatorConfiguration(byte[] buf)
        {
            RetranslatorConfig ServerArray;
            try
            {
                ServerArray = new RetranslatorConfig(buf);
            }
            catch
            {
                return;
            }

            ClientService.SetRetranslator(ServerArray.IPaddress, accessIpAddress);

            for (byte i = 0; i < ServerArray.ServerCount; i++)
            {
                ServerConfiguration.SetServerConfig(ServerArray.IPaddress[i], ServerArray.ServerConfig[i]);
            }

            // The lock is re-entered by ServerList, which Monitor allows on the same thread, and
            // the snapshot lets entries be removed inside the loop.
            lock (ServerUnits)
            {
                List<ServerUnit> toChange = new List<ServerUnit>();
                foreach (ServerUnit serverUnit in ServerList)
                {
                    byte serverIndex = serverUnit.serverIndex;
                    // The position of the unit's address in the new list becomes its server index;
                    // for example an address now at position 2 moves a unit from key 0 to key 2.
                    int index = Array.IndexOf(ServerArray.IPaddress, serverUnit.serverIpAddress);
                    if (index < 0)
                    {
                        ServerUnits.Remove(serverIndex); // remove old
                        serverUnit.Dispose();
                    }
                    else if (index != serverIndex)
                    {
                        // Moved units are removed first and put back only after the loop, so one
                        // unit's new key cannot be removed again as another unit's old key.
                        ServerUnits.Remove(serverIndex); // re-order
                        serverUnit.serverIndex = (byte)index;
                        toChange.Add(serverUnit);
                    }
                }

                foreach (var v in toChange) // add changed
                    ServerUnits[v.serverIndex] = v;

                toChange.Clear();
                toChange = null;
            }
        }

        /// <summary>
        /// Body of the background thread. Each pass reconnects if the link is down, sends pending
        /// camera lists, drains the messages already waiting, runs periodic checks and sleeps 100
        /// ms; when the run flag clears it unregisters the user and calls OnExit on each unit.
        /// </summary>
        void LookForServer()
        {
            // Set once a connection has been used; the next disconnect then resets every unit's
            // config to the default and reports the state change.
            bool restartVideo = false;
            // Set for server versions 6 to 10, whose video start waits for the first SendDateTime
            // that carries a channel count.
            bool startVideo = false;
            TcpClient client = null;
            ControlHeader responseHeader;
            int version = 0;

            // Updated whenever a LOOK_FOR_CAMERA request is sent; the loop re-sends one after 10
            // seconds without one.
            DateTime LastArchiveEvent = DateTime.Now;
            DateTime LastLookForServer = DateTime.Now;
            // Server time of the last SendDateTime; event times are this value plus the
            // milliseconds counted since then from startTime.
            DateTime CurrentArchiveTime = DateTime.MinValue;

            int startTime = Environment.TickCount;

            List<ServerUnit> changeCamerasList = new List<ServerUnit>();

            responseHeader = ControlHeader.ClearHeader;

            while (ClientService.RunLookForServices[accessIpAddress])
            {
                // Detects a dropped socket so the reconnect branch runs on this pass.
                if (Connected && (client == null || !client.Connected)) Connected = false;

                if (!Connected)
                {
                    if (restartVideo)
                    {
                        foreach (ServerUnit serverUnit in ServerList)
                        {
                            // Resetting to the default config makes each unit's Connected false,
                            // so OnChangeState reports the loss once.
                            ServerConfiguration.SetServerConfig(serverUnit.serverIpAddress, ServerConfig.DefaultServerConfig);
                            serverUnit.OnChangeState();
                        }
                        restartVideo = false;
                    }

                    // A socket left open by a rejected identify or a bad message is closed here,
                    // after a QUIT request, before a new connection is made.
                    if (client != null && client.Connected)
                    {
                        CtrlClient.SendRequest(clientStream, (ushort)Asks.QUIT, ControlHeader.ClientID, null);
                        clientStream.Close();
                        client.Close();
                        client = null;
                    }

                    // On failure this retries once a second until a connection succeeds or the run
                    // flag clears.
                    client = ClientService.ConnectClient(accessIpAddress, (int)ControlPort.RealTime);
                    if (client == null)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    clientStream = client.GetStream();
                    byte[] buf = CtrlClient.SimpleRequest(
                        clientStream, (ushort)Asks.IDENTIFY, ControlHeader.ClientID, id,
                        out responseHeader
                        );

                    // The server returns 65535 in cameraIndex when it does not accept the login.
                    ushort userIndex = responseHeader.cameraIndex;
                    if (buf != null && buf.Length > 18)
                    {
                        // The retranslator byte is read only when the reply also carries
                        // configuration bytes after byte 18.
                        Retranslator = (buf[17] != 0);
                    }

                    // A refused login or a reply too short for a version leaves the socket open
                    // and retries after one second; the next pass closes it before connecting
                    // again.
                    if (userIndex == 65535 || (version = CheckVersion(accessIpAddress, buf, !Retranslator)) < 0)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    // From version 20 the user index is stored shifted into the high byte, so user
                    // 3 is kept as 768.
                    if (version >= 20)
                    {
                        lock (CtrlClient.UserIndecies)
                        {
                            CtrlClient.UserIndecies[accessIpAddress] = (ushort)(userIndex << 8);
                        }
                    }
                    // Any exception from the RTP registration is ignored so the control connection
                    // still comes up.
                    try
                    {
						RtpClient.add_user(accessIpAddress, server_inx, buf, userIndex);
                    }
                    catch { }

                    // buf is not null here, since CheckVersion returned a non-negative version;
                    // bytes after 18 are the server configuration, or a retranslator's server
                    // list.
                    if (buf.Length > 18)
                    {
                        buf = buf.Skip(18).ToArray();
                        if (Retranslator)
                        {
                            ApplyNewRetranslatorConfiguration(buf);
                        }
                        else
                        {
                            ServerConfiguration.SetServerConfig(accessIpAddress, buf);
                        }
                    }
                    else
                    {
                        // Without configuration bytes the real-time state is requested separately.
                        CtrlClient.GetServerRealTimeState(accessIpAddress);
                    }

                    if (!Retranslator)
                    {
                        CtrlClient.GetServerRecordState(accessIpAddress);
                    }


                    // Servers of version 6 to 10 start video only after the first time event that
                    // carries a channel count; see SendDateTime.
                    if (version >= 6 && version <= 10)
						startVideo = true;
                    else if (!isStopped) 
                    {
                        // For versions outside 6 to 10 video starts at once, but only for units
                        // whose server already reports a known input format.
                        foreach (ServerUnit serverUnit in ServerList)
                        {
                            if (serverUnit.Connected)
                            {
                                serverUnit.RealTimeControl.OnStartVideo();
                            }
                        }
                    }

                    // Every unit is flagged so the new connection receives all camera lists again.
                    foreach (ServerUnit serverUnit in ServerList)
                    {
                        serverUnit.changeCameras = true;
                    }
                    CurrentArchiveTime = DateTime.MinValue;
                    LastArchiveEvent = DateTime.Now;
                    // Backdating by 30 seconds makes the record-state check below run on the first
                    // pass after a connect.
                    LastLookForServer = DateTime.Now - TimeSpan.FromSeconds(30);
                }

                // The flagged units are collected under the lock and the requests sent outside it;
                // a failed send leaves the flag set for the next pass.
                lock (ServerUnits)
                {
                    changeCamerasList = ServerUnits.Select(c => c.Value).Where(c => c.changeCameras).ToList();
                }
                foreach (ServerUnit serverUnit in changeCamerasList)
                {
                    if (serverUnit.LookForRequest(clientStream))
                    {
                        LastArchiveEvent = DateTime.Now;
                    }
                }


                // Marks the link as up after the identify and requests; it goes back to false on a
                // bad header, short data or a closed socket.
                Connected = true;

                foreach (ServerUnit serverUnit in ServerList)
                {
                    serverUnit.OnChangeState();
                }

                restartVideo = true;

                // Only headers already buffered are read, so the loop never blocks on the socket
                // and still reaches the periodic work below.
                while (
                    ClientService.RunLookForServices[accessIpAddress] &&
                    clientStream.DataAvailable &&
                    ClientService.ReadHeader<ControlHeader>(clientStream, ref responseHeader)
                    )
                {
                    // Headers addressed with ClientID in cameraIndex go to the unit at index 0,
                    // the others to their serverIndex.
                    byte serverIndex = responseHeader.cameraIndex == ControlHeader.ClientID ? 
                        (byte)0 : 
                        responseHeader.serverIndex;
                    ServerUnit serverUnit = null;
                    lock (ServerUnits)
                    {
                        if (ServerUnits.ContainsKey(serverIndex))
                        {
                            serverUnit = ServerUnits[serverIndex];
                        }
                    }

                    byte[] buffer = null;
                    // The payload is read before checking the unit, so data for an unknown server
                    // index is still consumed and the stream stays aligned; an invalid header or
                    // short read drops the connection.
                    if (!ValidHeader(responseHeader) || responseHeader.size > 0 && (buffer = ClientService.ReadData(clientStream, responseHeader.size)) == null)
                    {
                        Connected = false;
                        break;
                    }

                    if (serverUnit == null) continue;

                    IRealTimeControl RealTimeControl = serverUnit.RealTimeControl;
                    int serverIpAddress = serverUnit.serverIpAddress;
                    byte serverCameraIndex = responseHeader.channelIndex;
                    Tag tag = (Tag)responseHeader.tag;

                    // Applied before the retranslator branch, so stored state is updated in both
                    // modes; ValidHeader has already required exactly one byte.
                    if (tag == Tag.NewState) ServerConfiguration.SetRealTimeState(serverIpAddress, serverCameraIndex, buffer[0]);

                    // When CtrlClient.Retranslator is set, every message is passed on raw and none
                    // of the tag handling below runs.
                    if (CtrlClient.Retranslator)
                    {
                        RealTimeControl.OnServerMessage(responseHeader, tag, buffer);
                        continue;
                    }

                    // For example with CurrentArchiveTime 12:00:00.000 and 1500 ms since the last
                    // SendDateTime, archiveTime is 12:00:01.500; before any SendDateTime it counts
                    // from DateTime.MinValue.
                    DateTime archiveTime = CurrentArchiveTime.AddMilliseconds(Environment.TickCount - startTime);

                    switch (tag)
                    {
                        case Tag.SendDateTime:
                            startTime = Environment.TickCount;

                            // A channel count of 255 means the message carries none; a real count
                            // is stored and starts deferred video for versions 6 to 10.
                            if (responseHeader.channelCount != 255)
                            {
                                ServerConfiguration.SetChannelCount(serverIpAddress, responseHeader.channelCount);
                                if (startVideo && !isStopped)
                                {
                                    RealTimeControl.OnStartVideo();
                                    startVideo = false;
                                }
                            }

                            DateTime NewArchiveTime;
                            // The payload is eight bytes read as DateTime.FromBinary; if reading
                            // or conversion throws, the previous server time is kept.
                            try
                            {
                                using (MemoryStream stream = new MemoryStream(buffer))
                                {
                                    BinaryReader binaryReader = new BinaryReader(stream);

                                    long lTime = binaryReader.ReadInt64();

                                    NewArchiveTime = DateTime.FromBinary(lTime);
                                }
                            }
                            catch
                            {
                                NewArchiveTime = CurrentArchiveTime;
                            }
                            if (!isStopped)
                            {
                                // Only servers below version 5 have their video restarted when the
                                // server time jumps backwards.
                                bool restartVideoOnServerChangeTime = version < 5 && CurrentArchiveTime > NewArchiveTime;
                                if (restartVideoOnServerChangeTime) RealTimeControl.OnRestartVideo();

                                RealTimeControl.OnChangeTime(NewArchiveTime);
                            }
                            CurrentArchiveTime = NewArchiveTime;
                            break;

                        case Tag.ArchiveStateOn:
                        case Tag.ArchiveStateOff:
                            LastLookForServer = DateTime.Now;

                            // An event for a camera not on the spy list flags the unit, so its
                            // camera list is sent again; a spied camera's record state is updated
                            // only while CheckWriter is set.
                            if (!serverUnit.IsSpying(serverCameraIndex)) serverUnit.changeCameras = true;
                            else if (CheckWriter)
                            {
                                ExtendedWorkState enState = (tag == Tag.ArchiveStateOn) ? ExtendedWorkState.OldServerRecordOn : ExtendedWorkState.RecordOff;
                                CtrlClient.SetRecordState(serverIpAddress, serverCameraIndex, enState);
                                RealTimeControl.OnSetRecordState(serverCameraIndex, (byte)enState, archiveTime);
                            }
                            break;

                        case Tag.Beep: // get vlaue form buffer
                            // A beep with no payload is a plain beep; a one byte payload carries
                            // an ExtendedWorkState handled like an archive-state change.
                            if (buffer == null)
                                RealTimeControl.OnBeep(serverCameraIndex, archiveTime);
                            else if (!serverUnit.IsSpying(serverCameraIndex)) serverUnit.changeCameras = true;
                            else if (CheckWriter)
                            {
                                ExtendedWorkState enState = (ExtendedWorkState)buffer[0];
                                CtrlClient.SetRecordState(serverIpAddress, serverCameraIndex, enState);
                                RealTimeControl.OnSetRecordState(serverCameraIndex, (byte)enState, archiveTime);
                            }
                            break;

                        case Tag.NewCameraName:
                            // Dropping the cached name makes the next CameraNameByInx load it
                            // again from ChannelPropertySet.
                            serverUnit.RemoveCameraName(serverCameraIndex);
                            RealTimeControl.OnNewCameraName(serverCameraIndex, archiveTime);
                            break;

                        case Tag.VideoSignalOff:
                        case Tag.VideoSignalOn:
                            EventTag et = tag == Tag.VideoSignalOff ? EventTag.VideoOff : EventTag.VideoOn;
                            byte videoSensorCaseState = 0;
                            // The optional one byte payload carries the sensor state and defaults
                            // to 0.
                            if (buffer != null) videoSensorCaseState = buffer[0];
                            RealTimeControl.OnChangeVideoSignal(serverCameraIndex, serverUnit.CameraNameByInx(serverCameraIndex), et, videoSensorCaseState, archiveTime);
                            break;

                        case Tag.MotionDetect:
                        case Tag.AlarmMotionDetect:
                        case Tag.AlarmDetect:
                            // ValidHeader has already required at least one whole 16 byte
                            // rectangle, so the conversion receives a non-empty payload.
                            if (!serverUnit.IsSpying(serverCameraIndex)) serverUnit.changeCameras = true;
                            else
                            {
                                EventTag eventTag;
                                ColorRECT[] ColorRectList = ByteArrayToColorRectList(buffer, tag, out eventTag);
                                RealTimeControl.OnMotionDetect(serverCameraIndex, serverUnit.CameraNameByInx(serverCameraIndex), eventTag, ColorRectList, archiveTime);
                                ColorRectList = null;
                            }
                            break;

                        case Tag.NewState:
                            RealTimeControl.OnNewState(serverCameraIndex, buffer[0], archiveTime);
                            break;

                        case Tag.RetranslatorConfigurationChanged:
                            ApplyNewRetranslatorConfiguration(buffer);
                            break;

                        case Tag.ServerConnected:
                            // The payload is parsed as a ServerConfig; a known input format in it
                            // makes OnChangeState report the unit as connected.
                            ServerConfiguration.SetServerConfig(serverIpAddress, buffer);
                            if (!isStopped)
                            {
                                serverUnit.RealTimeControl.OnStartVideo();
                            }
                            serverUnit.OnChangeState();
                            break;

                        case Tag.ServerNotConnected:
                            ServerConfiguration.SetServerConfig(serverIpAddress, ServerConfig.DefaultServerConfig);
                            serverUnit.OnChangeState();
                            break;
                    }
                }

                // Runs once per pass, after the waiting messages have been handled.
                if(!isStopped)
                {
                    foreach (ServerUnit serverUnit in ServerList)
                    {
                        serverUnit.RealTimeControl.OnPeriodicalCall();
                    }
                }

                DateTime now = DateTime.Now;

                if (ServerUnits.Count > 0)
                {
                    // A current time earlier than the last request means the wall clock was set
                    // back, so video restarts and a new request is sent.
                    if (now < LastArchiveEvent) // time was changed
                    {
                        if (!isStopped)
                        {
                            foreach (ServerUnit serverUnit in ServerList)
                            {
                                serverUnit.RealTimeControl.OnRestartVideo();
                            }
                        }

                        lock (ServerUnits)
                        {
                            // Only the first unit is flagged; its successful request refreshes
                            // LastArchiveEvent, so a quiet link re-sends one request about every
                            // 10 seconds.
                            ServerUnits.First().Value.changeCameras = true;
                        }
                    }
                    else if (now - LastArchiveEvent > TimeSpan.FromSeconds(10))
                    {
                        lock (ServerUnits)
                        {
                            ServerUnits.First().Value.changeCameras = true;
                        }
                    }
                }

                // When the record-state check runs, that pass skips its 100 ms sleep; hybrid
                // servers are left out of the check.
                if (CheckWriter && !isStopped && now - LastLookForServer > TimeSpan.FromSeconds(30))
                {
                    foreach (ServerUnit serverUnit in ServerList)
                    {
                        if (!CtrlClient.IsHybrid(serverUnit.serverIpAddress)) serverUnit.RealTimeControl.OnCheckRecordState(CurrentArchiveTime);
                    }
                    LastLookForServer = DateTime.Now;
                }
                else Thread.Sleep(100);
            }

            // After the loop ends, the user index and RTP registration are removed, QUIT is sent
            // if the socket is still open, and each unit gets OnExit.
            if (version >= 20)
            {
                lock (CtrlClient.UserIndecies)
                {
                    CtrlClient.UserIndecies.Remove(accessIpAddress);
                }
            }
            try
            {
				RtpClient.remove_user(accessIpAddress, server_inx);
            }
            catch { }

            try
            {
                if (client != null && client.Connected)
                {
                    CtrlClient.SendRequest(clientStream, (ushort)Asks.QUIT, ControlHeader.ClientID, null);
                    clientStream.Close();
                    client.Close();
                    client = null;
                }
            }
            catch { }

            foreach (ServerUnit serverUnit in ServerList)
            {
                serverUnit.RealTimeControl.OnExit();
            }
        }

        /// <summary>
        /// Converts a payload of 16 byte records into rectangles; trailing bytes beyond a whole
        /// record are ignored. The low 24 bits of bottom are the coordinate and the top 8 bits,
        /// used only for AlarmDetect, give the zone type and event code.
        /// </summary>
        internal static ColorRECT[] ByteArrayToColorRectList(byte[] bytearray, Tag tag, out EventTag eventTag)
        {
            int len = bytearray.Length / 16;
            ColorRECT[] ColorRectList = new ColorRECT[len];

            ExRECT rect = new ExRECT();
            int buflen = 0;
            int rectsize = Marshal.SizeOf(rect);
            // A single unmanaged buffer is reused for every record and freed after the loop.
            var ptr = Marshal.AllocHGlobal(rectsize);
            byte mask = 0x3;

            for (int i = 0; i < len; i++)
            {
                Marshal.Copy(bytearray, buflen, ptr, rectsize);
                // The read offset advances by 16 bytes per record whatever Marshal.SizeOf returns.
                buflen += 16;
                rect = (ExRECT)Marshal.PtrToStructure(ptr, rect.GetType());
                // For example a bottom of 0x10000064 gives a coordinate of 0x64 and a mask of 16.
                ColorRectList[i].rect.bottom = rect.bottom & 0xFFFFFF;
                ColorRectList[i].rect.left = rect.left;
                ColorRectList[i].rect.right = rect.right;
                ColorRectList[i].rect.top = rect.top;
                if (tag == Tag.AlarmDetect)
                {
                    // For AlarmDetect the event tag comes from the mask of the last
                    // rectangle only, because mask is overwritten on every pass.
                    mask = (byte)(rect.bottom >> 24);
                    if (mask <= 2)
                    {
                        ColorRectList[i].zoneType = (ZoneType)mask;
                        if (ColorRectList[i].zoneType == ZoneType.Detect) mask = 4;
                    }
                    else
                    {
                        ColorRectList[i].zoneType = ZoneType.Unknown;

                        // Masks above 2 give an Unknown zone; values from 15 to 28 pass through as
                        // the event code and all others become 3, so the 16 above stays 16.
                        if (mask < 15 || mask > 28) mask = 3;
                    }
                }
                else
                {
                    ColorRectList[i].zoneType = ZoneType.Detect;
                }

            }
            Marshal.FreeHGlobal(ptr);

            switch (tag)
            {
                case Tag.MotionDetect:
                    eventTag = EventTag.VideoDetect;
                    break;
                case Tag.AlarmMotionDetect:
                    eventTag = EventTag.VideoDetect;
                    break;
                default:
                    // For AlarmDetect the event tag is the final mask value, which stays 3 if
                    // there were no records.
                    eventTag = (EventTag)mask;
                    break;
            }
            return ColorRectList;
        }
    }

    /// <summary>
    /// Per-server state on one link: its index and address, the callback target, cached camera
    /// names and the cameras being spied; changeCameras starts true so the first pass sends its
    /// list.
    /// </summary>
    class ServerUnit
        : IDisposable
    {
        internal byte serverIndex;
        internal int serverIpAddress;
        internal IRealTimeControl RealTimeControl;
        internal Dictionary<int, string> cameraNames = new Dictionary<int, string>();
        internal bool prevConnected = false;
        internal bool changeCameras = true;
        internal List<byte> spyCameras = new List<byte>();

        internal ServerUnit(
            byte serverIndex, 
            IRealTimeControl RealTimeControl, 
            int serverIpAddress,
            byte cameraIndex, 
            bool Spy)
        {
            this.serverIndex = serverIndex;
            this.serverIpAddress = serverIpAddress;
            this.RealTimeControl = RealTimeControl;

            if (Spy) spyCameras.Add(cameraIndex);
        }

        /// <summary>
        /// Derived from the stored server config; an UNKNOWN input format counts as not connected.
        /// </summary>
        internal bool Connected
        {
            get
            {
                return CtrlClient.ServerConfig[serverIpAddress].InputFormat != InputFormat.UNKNOWN;
            }
        }

        /// <summary>
        /// Reports only changes; prevConnected starts false, so the first call reports true if
        /// connected and nothing otherwise.
        /// </summary>
        internal void OnChangeState()
        {
            bool connected = Connected;
            if (prevConnected != connected)
            {
                prevConnected = connected;
                RealTimeControl.OnChangeState(connected);
            }
        }

        /// <summary>
        /// Caches names per camera index; a miss loads the name through ChannelPropertySet and
        /// stores it until RemoveCameraName drops it.
        /// </summary>
        internal string CameraNameByInx(int cameraInx)
        {
            string CameraName;
            lock (cameraNames)
            {
                if (cameraNames.ContainsKey(cameraInx)) CameraName = cameraNames[cameraInx];
                else
                {
                    ChannelPropertySet channelPropertySet = new ChannelPropertySet(serverIpAddress, cameraInx);
                    CameraName = channelPropertySet.CameraName;
                    cameraNames.Add(cameraInx, CameraName);
                }
            }
            return CameraName;
        }

        internal void RemoveCameraName(int cameraInx)
        {
            lock (cameraNames)
            {
                if (cameraNames.ContainsKey(cameraInx)) cameraNames.Remove(cameraInx);
            }
        }

        /// <summary>
        /// Adds or removes a camera from the spy list and flags the unit only when the list
        /// actually changed, so repeated calls send no extra requests.
        /// </summary>
        internal void LookForCamera(byte cameraIndex, bool Spy)
        {
            lock (spyCameras)
            {
                if (Spy)
                {
                    if (!spyCameras.Contains(cameraIndex))
                    {
                        spyCameras.Add(cameraIndex);
                        changeCameras = true;
                    }
                }
                else
                {
                    if (spyCameras.Contains(cameraIndex))
                    {
                        spyCameras.Remove(cameraIndex);
                        changeCameras = true;
                    }
                }
            }
        }

        internal bool IsSpying(byte cameraInx)
        {
            bool ret;
            lock (spyCameras)
            {
                ret = spyCameras.Contains(cameraInx);
            }
            return ret;
        }

        /// <summary>
        /// Sends the spied camera indexes as the payload, or no payload when the list is empty; on
        /// success the flag clears and true is returned, otherwise the flag stays for a retry.
        /// </summary>
        internal bool LookForRequest(NetworkStream clientStream)
        {
            byte[] buffer = null;
            lock (spyCameras)
            {
                if (spyCameras.Count > 0) buffer = spyCameras.ToArray();
            }
            bool ret = false;
            if (CtrlClient.SendRequest(clientStream, (ushort)GalvoRia.Realtime.BaseTypes.Enums.Asks.LOOK_FOR_CAMERA, serverIndex, 0, buffer))
            {
                ret = true;
                changeCameras = false;
            }
            buffer = null;
            return ret;
        }

        /// <summary>
        /// Called after the unit is removed from ServerUnits; the lists are set to null, so the
        /// unit must not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            cameraNames.Clear();
            cameraNames = null;
            spyCameras = null;
        }
    }

    /// <summary>
    /// Instance indexer over a static table shared by every instance and every access address;
    /// addresses without an entry read as DefaultServerConfig.
    /// </summary>
    public class ServerConfiguration
    {
        internal ServerConfiguration() { }

        static Dictionary<int, ServerConfig> m_ServerConfig = new Dictionary<int, ServerConfig>();
        public ServerConfig this[int ipAddressInt] // at index
        {
            get
            {
                lock (m_ServerConfig)
                {
                    if (m_ServerConfig.ContainsKey(ipAddressInt))
                    {
                        return m_ServerConfig[ipAddressInt];
                    }
                }
                return ServerConfig.DefaultServerConfig;
            }
        }

        /// <summary>
        /// Adds a default entry for a new address; callers hold the lock on m_ServerConfig when
        /// calling it.
        /// </summary>
        static void CheckServerConfig(int ipAddressInt)
        {
            if (!m_ServerConfig.ContainsKey(ipAddressInt))
            {
                m_ServerConfig.Add(ipAddressInt, ServerConfig.DefaultServerConfig);
            }
        }

        /// <summary>
        /// Each setter reads the entry, changes it and stores it back under the lock; setting the
        /// version also clears the name, channel count and real-time state.
        /// </summary>
        internal static void SetVersion(int ipAddressInt, byte Version)
        {
            lock (m_ServerConfig)
            {
                CheckServerConfig(ipAddressInt);

                ServerConfig ServerConfig = m_ServerConfig[ipAddressInt];
                ServerConfig.Version = Version;
                ServerConfig.ServerName = string.Empty;
                ServerConfig.ChannelCount = 0;
                ServerConfig.RealTimeState = null;
                m_ServerConfig[ipAddressInt] = ServerConfig;
            }
        }

        internal static void SetInputFormat(int ipAddressInt, InputFormat InputFormat)
        {
            lock (m_ServerConfig)
            {
                CheckServerConfig(ipAddressInt);

                ServerConfig ServerConfig = m_ServerConfig[ipAddressInt];
                ServerConfig.InputFormat = InputFormat;
                m_ServerConfig[ipAddressInt] = ServerConfig;
            }
        }

        internal static void SetServerName(int ipAddressInt, string ServerName)
        {
            lock (m_ServerConfig)
            {
                CheckServerConfig(ipAddressInt);

                ServerConfig ServerConfig = m_ServerConfig[ipAddressInt];
                ServerConfig.ServerName = ServerName;
                m_ServerConfig[ipAddressInt] = ServerConfig;
            }
        }

        internal static void SetChannelCount(int ipAddressInt, byte ChannelCount)
        {
            lock (m_ServerConfig)
            {
                CheckServerConfig(ipAddressInt);

                ServerConfig ServerConfig = m_ServerConfig[ipAddressInt];
                ServerConfig.ChannelCount = ChannelCount;
                m_ServerConfig[ipAddressInt] = ServerConfig;
            }
        }

        /// <summary>
        /// The channel count follows the array length through a byte cast, so 4 states give 4
        /// channels and 256 would give 0.
        /// </summary>
        internal static void SetRealTimeState(int ipAddressInt, byte[] RealTimeState)
        {
            lock (m_ServerConfig)
            {
                CheckServerConfig(ipAddressInt);

                ServerConfig ServerConfig = m_ServerConfig[ipAddressInt];
                ServerConfig.RealTimeState = RealTimeState;
                ServerConfig.ChannelCount = (byte)RealTimeState.Length;
                m_ServerConfig[ipAddressInt] = ServerConfig;
            }
        }

        /// <summary>
        /// Changes one camera's state in the stored array; a missing array or an index past its end
        /// leaves the entry unchanged. Unlike the other setters it adds no default entry first.
        /// </summary>
        internal static void SetRealTimeState(int ipAddressInt, int cameraIndex, byte state)
        {
            lock (m_ServerConfig)
            {
                ServerConfig ServerConfig = m_ServerConfig[ipAddressInt];
                byte[] RealTimeState = ServerConfig.RealTimeState;
                if(RealTimeState != null && cameraIndex < RealTimeState.Length)
                {
                    RealTimeState[cameraIndex] = state;
                    ServerConfig.RealTimeState = RealTimeState;
                    m_ServerConfig[ipAddressInt] = ServerConfig;
                }
            }
        }

        internal static void SetServerConfig(int ipAddressInt, ServerConfig ServerConfig)
        {
            lock (m_ServerConfig)
            {
                CheckServerConfig(ipAddressInt);

                m_ServerConfig[ipAddressInt] = ServerConfig;
            }
        }

        /// <summary>
        /// Parses the raw configuration bytes and stores them through the overload above.
        /// </summary>
        internal static void SetServerConfig(int ipAddressInt, byte[] buf)
        {
            var serverConfig = new ServerConfig(buf);

            SetServerConfig(ipAddressInt, serverConfig);
        }
    }
}
