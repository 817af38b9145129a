/*
 * Gives one camera channel on a recorder a client handle for reading and changing its writer
 * parameters and for sending writer control commands. Every command goes through SimpleRequest:
 * hybrid hosts get a translated tag sent over the gateway port, while other hosts use a lazily
 * opened TCP connection that is reopened and retried once when the reply tag does not match. The
 * parameter properties read from a local copy refreshed at most every 10 seconds and write back
 * the whole block. A static per-address version table, filled by CheckWriter and by parameter
 * reads, picks the parameter encoding and which commands are allowed.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace GalvoRia.Archive.WriterClient
{
    using BaseTypes;
    using BaseTypes.Enums;
    using BaseTypes.Structs;
    using WriterBase.Enums;
    using Realtime.RealtimeClient;
    using Realtime.BaseTypes.Structs;
    using Realtime.BaseTypes.Enums;
    using BaseClient;
    using BaseClient.Enums;

    public class WriterPropertySet: IDisposable
    {
        /// <summary>
        /// Protocol levels compared with Version: 1 is assumed when a CheckWriter reply carries no
        /// payload, 2 enables the dedicated work-state command, 3 enables external-event recording
        /// and higher work modes, and 4 is preset for hybrid hosts.
        /// </summary>
        private const byte OLDWRTRDLL_VERSION = 1;
        private const byte ONLY_WORKSTATE_VERSION = 2;
        private const byte EXTERNALEVENT_VERSION = 3;
        private const byte OVER_GATE_VERSION = 4;
        private const int OVER_GATE_PORT = (int)ControlPort.RealTime;
        private const int WRITER_CONTROL_PORT = (int)ControlPort.Writer;

        private int ipAddress;
        /// <summary>
        /// For non-hybrid hosts listed in ServerIndecies, the low byte holds the channel and the
        /// high byte holds the server index; otherwise it is the channel as given.
        /// </summary>
        private ushort cameraIndex;
        private WriterParameters WP = new WriterParameters();
        /// <summary>
        /// MinValue makes the first property access fetch parameters from the recorder.
        /// </summary>
        private DateTime WP_RefreshTime = DateTime.MinValue;
        /// <summary>
        /// Used only on the non-hybrid path; both stay null until the first request and again after
        /// Close.
        /// </summary>
        private TcpClient client = null;
        private NetworkStream clientStream = null;

        public WriterPropertySet(int ipAddress, int cameraIndex, string Login, string Password)
        {
            this.ipAddress = ipAddress;
            if (CtrlClient.IsHybrid(ipAddress))
            {
                SetVersion(ipAddress, OVER_GATE_VERSION);
            }
            else if (ClientService.ServerIndecies.ContainsKey(ipAddress))
            {
                // & binds tighter than | and << tighter than &, so channel 5 on server index 2
                // gives 5 | (2 << 8) = 517 (0x0205).
                cameraIndex = cameraIndex & 0xff | ClientService.ServerIndecies[ipAddress] << 8;
            }
            this.cameraIndex=(ushort)cameraIndex;
            // This is only a local default; the first successful refresh overwrites it with the
            // recorder's value.
            WP.State = WorkState.On;
            // Calling CheckWriter here records the version before any property is used; its result
            // overwrites the value preset for hybrid hosts.
            CheckWriter();
        }

        /// <summary>
        /// Shared by all instances and keyed by address, so one check informs every channel of the
        /// same recorder; access is locked because instances may run on different threads.
        /// </summary>
        private static Dictionary<int, byte> m_Versions = new Dictionary<int, byte>();
        public static byte Version(int ipAddressInt)
        {
            // An address that has never been checked reports 0, which is below every version
            // constant.
            byte version = 0;
            lock (m_Versions)
            {
                if (m_Versions.ContainsKey(ipAddressInt))
                    version = m_Versions[ipAddressInt];
            }
            return version;
        }

        private static void SetVersion(int ipAddress, byte version)
        {
            lock (m_Versions)
            {
                m_Versions[ipAddress] = version;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Close();

        }
        #endregion

        private bool ConnectToServer()
        {
            // A null client leaves the fields unset, so the next SimpleRequest tries to connect
            // again.
            client = ClientService.ConnectClient(ipAddress, WRITER_CONTROL_PORT);
            if (client == null)
            {
                return false;
            }
            else
            {
                clientStream = client.GetStream();
                return true;
            }
        }

        /// <summary>
        /// Clears both fields so a later non-hybrid request reconnects; each field is checked
        /// first, so repeated calls do nothing extra.
        /// </summary>
        private void Close()
        {
            if (clientStream != null)
            {
                clientStream.Close();
                clientStream.Dispose();
                clientStream = null;
            }
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }

        public byte[] SimpleRequest(WriterTag ctag, byte[] request, out bool error)
        {
            // Starts as true so an early return of null also reports failure; otherwise error
            // means the reply tag differed from the request tag.
            error = true;
            byte[] result;
            if (CtrlClient.IsHybrid(ipAddress))
            {
                Tag tag;
                switch (ctag)
                {
                    case WriterTag.SetExternalEventRecord: tag = Tag.SetExternalEventRecord; break;
                    case WriterTag.SetWorkState: tag = Tag.SetWorkState; break;
                    case WriterTag.CheckWriter: tag = Tag.CheckWriter; break;
                    case WriterTag.GetWriterParam: tag = Tag.GetWriterParameters; break;
                    case WriterTag.SetWriterParam: tag = Tag.SetWriterParameters; break;
                    case WriterTag.GetFACount: tag = Tag.GetFACount; break;
                    // Tags without a gateway equivalent, such as the save and load settings
                    // commands, return null with error set on hybrid hosts.
                    default: return null;
                }
                ControlHeader response;
                // Hybrid requests go by address and port on each call and never touch client or
                // clientStream.
                result = CtrlClient.SimpleRequest(ipAddress, OVER_GATE_PORT, (ushort)tag, cameraIndex, request, out response);
                error = response.tag != (int)tag;
            }
            else
            {
                if (client == null)
                {
                    if (!ConnectToServer()) return null;
                }
                ControlHeader response = ControlHeader.ClearHeader;
                result = CtrlClient.SimpleRequest(clientStream, (ushort)ctag, cameraIndex, request, out response);
                error = response.tag != (int)ctag;
                // A mismatched reply is treated as a broken connection: the stream is reopened and
                // the request is sent exactly once more, and a second mismatch is returned as is.
                if (error)
                {
                    Close();
                    if (!ConnectToServer()) return null;
                    result = CtrlClient.SimpleRequest(clientStream, (ushort)ctag, cameraIndex, request, out response);
                    error = response.tag != (int)ctag;
                }
            }
            return result;
        }

        private bool GetWriterParameters(ref WriterParameters WriterParameters)
        {
            bool error;
            byte[] buff = SimpleRequest(WriterTag.GetWriterParam, null, out error);
            if (buff == null || error) return false;
            // FromArray fills the parameters and returns their version byte, which can raise the
            // recorded version but never lower it.
            byte version = WriterParameters.FromArray(buff);
            if (version > Version(ipAddress)) SetVersion(ipAddress, version);
            buff = null;
            return true;
        }

        private bool SetWriterParameters(WriterParameters WriterParameters)
        {
            bool error;
            // The block is encoded for the currently recorded version, so CheckWriter must have
            // run first for the matching layout to be used.
            byte[] buff = WriterParameters.ToArray(Version(ipAddress));
            byte[] response = SimpleRequest(WriterTag.SetWriterParam, buff, out error);
            buff = null;
            response = null;
            return !error;
        }

        private bool RefreshWP()
        {
            // Parameters fetched 7 seconds earlier are served from the local copy; after 10
            // seconds they are fetched again. A failed fetch keeps the old copy and time, so the
            // next access retries.
            if (DateTime.Now - WP_RefreshTime < TimeSpan.FromSeconds(10))
                return true;
            if (GetWriterParameters(ref WP))
            {
                WP_RefreshTime = DateTime.Now;
                return true;
            }
            return false;
        }

        private bool SaveWP()
        {
            if (SetWriterParameters(WP))
            {
                // A successful save counts as a fresh read; after a failed save WP still holds the
                // local change but the timer is unchanged.
                WP_RefreshTime = DateTime.Now;
                return true;
            }
            return false;
        }

        public WriteStream WriteStream 
        { 
            get
            {
                // A failed refresh is ignored here, so the cached or default value is returned.
                RefreshWP();
                return WP.WriteStream; 
            }
            set
            {
                // The setters refresh before changing one field, because SaveWP sends the entire
                // block; when the refresh fails, nothing is changed or sent.
                if (!RefreshWP()) return;
                WP.WriteStream = value; 
                SaveWP();
            }
        }

        public UInt32 MainStreamInterval 
        { 
            get
            {
                RefreshWP();
                return WP.MainStreamInterval; 
            }
            set
            {
                if (!RefreshWP()) return;
                WP.MainStreamInterval = value;
                SaveWP();
            }
        }

        public bool SetWorkState(WorkState state)
        {
            bool error;
            // The payload is the single byte of the enum value.
            byte[] response = SimpleRequest(WriterTag.SetWorkState, new byte[] {(byte)state}, out error);
            return !error;
        }

        public bool SetExternalEventRecord(bool SwitchOn)
        {
            // Recorders below version 3 are not contacted and the call reports failure.
            if (Version(ipAddress) < EXTERNALEVENT_VERSION) return false;
            bool error;
            byte[] response = SimpleRequest(WriterTag.SetExternalEventRecord, new byte[] { (byte)(SwitchOn ? 1 : 0) }, out error);
            return !error;
        }

        public UInt32 PostEventInterval 
        { 
            get
            {
                RefreshWP();
                return WP.PostEventInterval; 
            }
            set
            {
                if (!RefreshWP()) return;
                WP.PostEventInterval = value;
                SaveWP();
            }
        }

        public UInt32 PreEventInterval 
        { 
            get
            {
                RefreshWP();
                return WP.PreEventInterval; 
            }
            set
            {
                if (!RefreshWP()) return;
                WP.PreEventInterval = value; 
                SaveWP();
            }
        }

        public WorkState State 
        {
            get
            {
                RefreshWP();
                return WP.State;
            }
            set
            {
                // From version 2 the dedicated command is sent and the cached state is updated
                // whatever the reply; earlier versions need the whole parameter block rewritten.
                if (Version(ipAddress) >= ONLY_WORKSTATE_VERSION)
                {
                    SetWorkState(value);
                    WP.State = value;
                }
                else
                {
                    if (!RefreshWP()) return;
                    WP.State = value;
                    SaveWP();
                }
            }
        }

        public ChanelWorkMode WorkMode
        {
            get
            {
                RefreshWP();
                return WP.WorkMode;
            }
            set
            {
                if (!RefreshWP()) return;
                // Recorders older than version 3, including version 0 when the version is unknown,
                // accept modes only up to RecordOnEvent. Higher values are lowered to RecordOnEvent rather
                // than rejected.
                if ((Version(ipAddress) < EXTERNALEVENT_VERSION) && (value > ChanelWorkMode.RecordOnEvent))
                {
                    value = ChanelWorkMode.RecordOnEvent;
                }

                WP.WorkMode = value;
                SaveWP();
            }
        }

        public bool SaveAllSettingsCam()
        {
            bool error;
            // Only the reply tag is checked; any returned data is discarded.
            SimpleRequest(WriterTag.SaveAllSettingsCam, null, out error);
            return !error;
        }

        public bool SaveAllSettingsAllCam(byte[] nChannels)
        {
            bool error;
            // nChannels is sent unchanged as the request payload.
            SimpleRequest(WriterTag.SaveAllSettingsAllCam, nChannels, out error);
            return !error;
        }

        public bool LoadAllSettingsCam()
        {
            // Resetting the refresh time makes the next property access fetch the reloaded
            // settings.
            WP_RefreshTime = DateTime.MinValue;
            bool error;
            SimpleRequest(WriterTag.LoadAllSettingsCam, null, out error);
            return !error;
        }

        public bool CheckWriter()
        {
            bool error;
            byte[] data = SimpleRequest(WriterTag.CheckWriter, null, out error);
            bool hasResponse = !error;
            if (hasResponse)
            {
                // A reply without payload means version 1; otherwise the first byte is the
                // version. Unlike GetWriterParameters, this overwrites the recorded version even
                // when it is lower.
                byte version = OLDWRTRDLL_VERSION;
                if (data != null)
                {
                    version = data[0];
                    data = null;
                }
                SetVersion(ipAddress, version);
            }
            return hasResponse;
        }

        public string Allocations(out Statistics stat)
        {
            string res = string.Empty;
            stat = StatisticsManager.EmptyStatistics();
            bool error;
            byte[] buffer = SimpleRequest(WriterTag.GetFACount, null, out error);
            // The error flag is not checked: any returned buffer is parsed, and without one an
            // empty string and empty statistics are returned.
            if (buffer != null)
            {
                res = StatisticsManager.FromArray(buffer, ref stat);
            }
            return res;
        }
    }
}
