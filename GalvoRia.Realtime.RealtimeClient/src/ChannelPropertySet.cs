/*
 * Wraps one camera channel on a video surveillance server, identified by server address and camera
 * index, and exposes its settings as properties that read and write through CtrlClient requests.
 * Most settings sit in one ChannelParameters block, CP. RefreshCP fetches it whole and reuses it
 * for 10 seconds, a setter changes one field, and SaveCP sends the whole block back. The camera
 * name and the ViewName, ViewTime and OriginalOSD flags can instead come from a smaller request in
 * GetOSDparameters, which has its own 10-second timestamp. Many members branch on
 * CtrlClient.Version of the server to pick older or newer request formats for picture formats,
 * overlay fields, motion zones and detector state.
 */
using System;
using GalvoRia.BaseClient;
using GalvoRia.BaseClient.Enums;
using GalvoRia.Realtime.BaseTypes;
using GalvoRia.Realtime.BaseTypes.Structs;
using GalvoRia.Realtime.BaseTypes.Enums;
using GalvoRia.Archive.BaseTypes.Enums;

namespace GalvoRia.Realtime.RealtimeClient
{
    /// <summary>
    /// Each instance caches parameters for one channel only, and nearly every property access can
    /// turn into a request to the server, so reading several properties in a row is cheap only
    /// while the 10-second cache window holds.
    /// </summary>
    public class ChannelPropertySet
    {
        /// <summary>
        /// Both constructors keep the address in its int and string forms, so later calls can pass
        /// the int form to CtrlClient. The camera index is narrowed to a byte without a range
        /// check, so 300 becomes 44 in the default unchecked context.
        /// </summary>
        public ChannelPropertySet(int ipAddress, int cameraIndex)
        {
            this.ipAddress = ipAddress;
            this.IP = ClientService.Int32ToIPAddress(ipAddress);
            this.cameraIndex = (byte)cameraIndex;
            // Sets the Client flag on the shared parameter block before any fetch or save uses it.
            CP.Client = true;
        }
        public ChannelPropertySet(string IP, int cameraIndex)
        {
            this.IP = IP;
            this.ipAddress = ClientService.ipAddressToInt32(IP);
            this.cameraIndex = (byte)cameraIndex;
            CP.Client = true;
        }
        public int ipAddress { get; private set; }
        public string IP { get; private set; }
        private byte cameraIndex;
        public int CamNum { get { return cameraIndex; } }
        /// <summary>
        /// Not cached: every read issues a new CtrlClient.GetChannelType call.
        /// </summary>
        public ChannelType ChannelType { get { return CtrlClient.GetChannelType(ipAddress, (int)cameraIndex); } }
        /// <summary>
        /// Queries the channel feature byte on every read and tests the SUPPORTS_SUBCHANNEL bit in
        /// it.
        /// </summary>
        public bool SupportsSubChannel
        {
            get
            {
                byte flags = 0;
                bool success = CtrlClient.DefineChannelFeatures(ipAddress, cameraIndex, out flags);
                return (flags & RealTime.SUPPORTS_SUBCHANNEL) != 0;
            }
        }


        /// <summary>
        /// Used for servers of version 6 and above. The raw reply is parsed straight into
        /// PictureFormat values by PictureFormat.ByteArrayToPictureFormatArray.
        /// </summary>
        internal static PictureFormat[] GetPictureFormatSupporting(int ipAddress, byte cameraIndex)
        {
            ControlHeader hdr;
            byte[] ret = CtrlClient.SimpleRequest(ipAddress, (int)ControlPort.RealTime, (ushort)Tag.GetPictureFormats, cameraIndex, null, out hdr);
            PictureFormat[] pfs = PictureFormat.ByteArrayToPictureFormatArray(ret);
            ret = null;
            return pfs;
        }
        /// <summary>
        /// Reads the buffer as big-endian 16-bit pairs. For example, bytes {0x01, 0x02, 0x00, 0x05}
        /// give {258, 5}. A null buffer or an odd length returns null, and an empty buffer gives an
        /// empty array.
        /// </summary>
        internal static ushort[] ByteArrayToUshortArray(byte[] buf)
        {
            if (buf == null) return null;
            int length = buf.Length;
            if ((length & 0x01) != 0) return null;
            length /= 2;
            ushort[] ret = new ushort[length];
            for (int i = 0; i < length; i++)
                ret[i] = (ushort)((buf[2*i]<<8) + buf[2*i+1]);

            return ret;
        }
        /// <summary>
        /// Used for servers below version 6, which answer the same GetPictureFormats tag with a
        /// list of 16-bit codes instead of PictureFormat records.
        /// </summary>
        internal static ushort[] OldGetPictureFormatSupporting(int ipAddress, byte cameraIndex)
        {
            ControlHeader hdr;
            byte[] ret = CtrlClient.SimpleRequest(ipAddress, (int)ControlPort.RealTime, (ushort)Tag.GetPictureFormats, cameraIndex, null, out hdr);
            ushort[] pfs = ByteArrayToUshortArray(ret);
            ret = null;
            return pfs;
        }
        public PictureFormat[] PictureFormatSupporting
        { 
            get 
            { 
                // Version 6 and above returns the new format directly. Older servers return codes
                // that are cast to OldPictureFormat and converted one by one, and a null or
                // odd-length reply gives null.
                if (CtrlClient.Version(ipAddress) >= 6)
                    return GetPictureFormatSupporting(ipAddress, cameraIndex);
                ushort [] pfs = OldGetPictureFormatSupporting(ipAddress, cameraIndex);
                if (pfs == null)
                    return null;
                PictureFormat[] pfss = new PictureFormat[pfs.Length];
                for (int i=0; i<pfss.Length; i++)
                {
                    pfss[i] = new PictureFormat((OldPictureFormat)pfs[i]);
                }
                pfs = null;
                return pfss;
            }
        }



        /// <summary>
        /// Shared parameter block that every cached getter reads, every setter changes, and SaveCP
        /// serializes whole.
        /// </summary>
        ChannelParameters CP = new ChannelParameters();
        /// <summary>
        /// Fills CP from the server reply, parsed according to the server's protocol version, and
        /// may also set m_AudioCodecID through the ref argument. A null reply or any exception
        /// while parsing returns false and leaves the cache timestamps alone.
        /// </summary>
        internal bool GetChannelParameters(int ipAddress, byte cameraIndex)
        {
            ControlHeader hdr;
            byte[] ret = CtrlClient.SimpleRequest(ipAddress, (int)ControlPort.RealTime, (ushort)Tag.GetChannelParam, cameraIndex, null, out hdr);
            bool success = false;
            if (ret != null)
            {
                try
                {
                    CP.FromByteArray(ret, CtrlClient.Version(ipAddress), ref m_AudioCodecID);
                    success = true;
                }
                catch { }
            }
            ret = null;
            return success;
        }

        /// <summary>
        /// Sends the whole CP block, not just the changed field. Success means only that the reply
        /// header carries the SetChannelParam tag, and the reply body is not read.
        /// </summary>
        internal bool SetChannelParameters(int ipAddress, byte cameraIndex)
        {
            ControlHeader hdr;
            byte[] buf = CP.ToByteArray(CtrlClient.Version(ipAddress),0);
            byte[] ret = CtrlClient.SimpleRequest(ipAddress, (int)ControlPort.RealTime, (ushort)Tag.SetChannelParam, cameraIndex, buf, out hdr);
            buf = null;
            ret = null;
            return hdr.tag == (ushort)Tag.SetChannelParam;
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first RefreshCP always fetches, because Now minus
        /// MinValue is far over 10 seconds.
        /// </summary>
        DateTime CP_RefreshTime = DateTime.MinValue;

        /// <summary>
        /// Returns the cached block if it was fetched less than 10 seconds ago. For example, a
        /// fetch at t=0s makes calls at t=5s skip the request, and a call at t=12s fetches again. A
        /// successful fetch also resets OSD_RefreshTime, so GetOSDparameters treats the name and
        /// flag fields just read as fresh.
        /// </summary>
        private bool RefreshCP()
        {
            if (DateTime.Now - CP_RefreshTime < TimeSpan.FromSeconds(10))
                return true;
            if (GetChannelParameters(ipAddress, cameraIndex))
            {
                CP_RefreshTime = DateTime.Now;
                OSD_RefreshTime = DateTime.Now;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A successful save restarts both 10-second windows, so reads right after a write return
        /// the values just sent without asking the server again.
        /// </summary>
        private bool SaveCP()
        {
            if (SetChannelParameters(ipAddress, cameraIndex))
            {
                CP_RefreshTime = DateTime.Now;
                OSD_RefreshTime = DateTime.Now;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Starts at -1 and is filled only as a side effect of GetChannelParameters.
        /// </summary>
        int m_AudioCodecID = -1;
        public int AudioCodecID
        {
            get
            {
                // Refreshes only while the codec is still unknown (0 or below) and the server is
                // version 7 or above. Within the 10-second window RefreshCP returns without
                // fetching, so -1 can still come back.
                if (m_AudioCodecID <= 0 && !(CtrlClient.Version(ipAddress) < 7))
                    RefreshCP();
                return m_AudioCodecID;
            }
        }
        #region Дополнительные параметры изображения

        /// <summary>
        /// Every cached setting follows this pattern. The getter refreshes first and returns the
        /// cached field. The setter refreshes first so the other fields in the block hold values
        /// read from the server, then changes one field and saves the whole block. The results of
        /// RefreshCP and SaveCP are not checked, so a failed write leaves the changed value in CP.
        /// </summary>
        public ushort Brightness
        {
            get
            {
                RefreshCP();
                return CP.Brightness;
            }
            set
            {
                RefreshCP();
                CP.Brightness = value;
                SaveCP();
            }
        }

        public ushort Contrast
        {
            get
            {
                RefreshCP();
                return CP.Contrast;
            }
            set
            {
                RefreshCP();
                CP.Contrast = value;
                SaveCP();
            }
        }

        public ushort Hue
        {
            get
            {
                RefreshCP();
                return CP.Hue;
            }
            set
            {
                RefreshCP();
                CP.Hue = value;
                SaveCP();
            }
        }

        public ushort Saturation
        {
            get
            {
                RefreshCP();
                return CP.Saturation;
            }
            set
            {
                RefreshCP();
                CP.Saturation = value;
                SaveCP();
            }
        }

        public uint DeInterlacing
        {
            get
            {
                RefreshCP();
                return CP.DeInterlacing;
            }
            set
            {
                RefreshCP();
                CP.DeInterlacing = value;
                SaveCP();
            }
        }
        #endregion
        #region Параметры основного канала
        /// <summary>
        /// Main stream settings, using the same refresh, change and save pattern on the shared
        /// block.
        /// </summary>
        public uint Bitrate
        {
            get
            {
                RefreshCP();
                return CP.Bitrate;
            }
            set
            {
                RefreshCP();
                CP.Bitrate = value;
                SaveCP();
            }
        }

        public bool BitrateControlMode
        {
            get
            {
                RefreshCP();
                return CP.BitrateControlMode;
            }
            set
            {
                RefreshCP();
                CP.BitrateControlMode = value;
                SaveCP();
            }
        }

        public ushort FrameRate
        {
            get
            {
                RefreshCP();
                return CP.FrameRate;
            }
            set
            {
                RefreshCP();
                CP.FrameRate = value;
                SaveCP();
            }
        }

        public ushort IQuant
        {
            get
            {
                RefreshCP();
                return CP.IQuant;
            }
            set
            {
                RefreshCP();
                CP.IQuant = value;
                SaveCP();
            }
        }

        public ushort KeyFrameInterval
        {
            get
            {
                RefreshCP();
                return CP.KeyFrameInterval;
            }
            set
            {
                RefreshCP();
                CP.KeyFrameInterval = value;
                SaveCP();
            }
        }

        public PictureFormat PictureFormat
        {
            get
            {
                RefreshCP();
                return CP.PictureFormat;
            }
            set
            {
                RefreshCP();
                CP.PictureFormat = value;
                SaveCP();
            }
        }

        #endregion
        #region Параметры режима ЧС
        /// <summary>
        /// Emergency settings share the same block, so setting any one of them also sends the
        /// current main, sub-stream and access fields.
        /// </summary>
        public uint EmergencyBitrate
        {
            get
            {
                RefreshCP();
                return CP.EmergencyBitrate;
            }
            set
            {
                RefreshCP();
                CP.EmergencyBitrate = value;
                SaveCP();
            }
        }

        public bool EmergencyBitrateControlMode
        {
            get
            {
                RefreshCP();
                return CP.EmergencyBitrateControlMode;
            }
            set
            {
                RefreshCP();
                CP.EmergencyBitrateControlMode = value;
                SaveCP();
            }
        }

        public ushort EmergencyFrameRate
        {
            get
            {
                RefreshCP();
                return CP.EmergencyFrameRate;
            }
            set
            {
                RefreshCP();
                CP.EmergencyFrameRate = value;
                SaveCP();
            }
        }

        public ushort EmergencyKeyFrameInterval
        {
            get
            {
                RefreshCP();
                return CP.EmergencyKeyFrameInterval;
            }
            set
            {
                RefreshCP();
                CP.EmergencyKeyFrameInterval = value;
                SaveCP();
            }
        }

        public PictureFormat EmergencyPictureFormat
        {
            get
            {
                RefreshCP();
                return CP.EmergencyPictureFormat;
            }
            set
            {
                RefreshCP();
                CP.EmergencyPictureFormat = value;
                SaveCP();
            }
        }

        /// <summary>
        /// The mode switch itself is just another field in the block, saved by a full write like
        /// the rest.
        /// </summary>
        public bool EmergencyMode
        {
            get
            {
                RefreshCP();
                return CP.EmergencyMode;
            }
            set
            {
                RefreshCP();
                CP.EmergencyMode = value;
                SaveCP();
            }
        }
        #endregion
        #region Параметры дополнительного канала (потока)
        /// <summary>
        /// Sub-stream settings are read and written whether or not SupportsSubChannel reports the
        /// feature, and the server decides what to do with them.
        /// </summary>
        public uint SubBitrate
        {
            get
            {
                RefreshCP();
                return CP.SubBitrate;
            }
            set
            {
                RefreshCP();
                CP.SubBitrate = value;
                SaveCP();
            }
        }

        public bool SubBitrateControlMode
        {
            get
            {
                RefreshCP();
                return CP.SubBitrateControlMode;
            }
            set
            {
                RefreshCP();
                CP.SubBitrateControlMode = value;
                SaveCP();
            }
        }

        public ushort SubFrameRate
        {
            get
            {
                RefreshCP();
                return CP.SubFrameRate;
            }
            set
            {
                RefreshCP();
                CP.SubFrameRate = value;
                SaveCP();
            }
        }

        public ushort SubIQuant
        {
            get
            {
                RefreshCP();
                return CP.SubIQuant;
            }
            set
            {
                RefreshCP();
                CP.SubIQuant = value;
                SaveCP();
            }
        }

        public ushort SubKeyFrameInterval
        {
            get
            {
                RefreshCP();
                return CP.SubKeyFrameInterval;
            }
            set
            {
                RefreshCP();
                CP.SubKeyFrameInterval = value;
                SaveCP();
            }
        }

        public PictureFormat SubPictureFormat
        {
            get
            {
                RefreshCP();
                return CP.SubPictureFormat;
            }
            set
            {
                RefreshCP();
                CP.SubPictureFormat = value;
                SaveCP();
            }
        }
        #endregion

        /// <summary>
        /// Last successful name and flag fetch. SaveCP and RefreshCP also set it, since a full
        /// block holds the same fields.
        /// </summary>
        DateTime OSD_RefreshTime = DateTime.MinValue;

        /// <summary>
        /// Uses the lighter GetCameraName request. The reply is read with BinaryReader, so the name
        /// is a length-prefixed string followed by two booleans, and a third boolean for
        /// OriginalOSD only from version 4 on. Any read error returns false without moving the
        /// timestamp, so the next call tries again.
        /// </summary>
        private bool GetOSDparameters()
        {
            if (DateTime.Now - OSD_RefreshTime < TimeSpan.FromSeconds(10))
                return true;
            ControlHeader hdr;
            byte[] ret = CtrlClient.SimpleRequest(ipAddress, (int)ControlPort.RealTime, (ushort)Tag.GetCameraName, cameraIndex, null, out hdr);
            if (ret == null)
                return false;
            try
            {
                using (System.IO.MemoryStream m = new System.IO.MemoryStream(ret))
                {
                    System.IO.BinaryReader br = new System.IO.BinaryReader(m);
                    CP.CameraName = br.ReadString();
                    CP.ViewName = br.ReadBoolean();
                    CP.ViewTime = br.ReadBoolean();
                    if (CtrlClient.Version(ipAddress) >= 4)
                        CP.OriginalOSD = br.ReadBoolean();
                    else
                        CP.OriginalOSD = false;
                }
            }
            catch
            {
                return false;
            }
            // Set only after parsing succeeds, so a failed or partial read never starts the
            // 10-second window.
            OSD_RefreshTime = DateTime.Now;
            ret = null;
            return true;
        }

        #region устанавливаемый при записи видео на диск оригинальный режим
        /// <summary>
        /// устанавливаемый при записи видео на диск оригинальный режим
        /// </summary>
        public bool OriginalOSD
        {
            // Servers below version 4 do not carry this flag, so the getter reports false and the
            // setter does nothing. The getter reads through the smaller request, while the setter
            // writes through the full block.
            get
            {
                if (CtrlClient.Version(ipAddress) < 4)
                    return (false);
                GetOSDparameters();
                return CP.OriginalOSD;
            }

            set
            {
                if (CtrlClient.Version(ipAddress) < 4)
                    return;
                RefreshCP();
                CP.OriginalOSD = value;
                SaveCP();
            }
        }
        #endregion

        public bool ViewName
        {
            get
            {
                // Version 2 and above reads the flag through the smaller GetCameraName request,
                // while version 0 and 1 use the full block. Writes always go through the full
                // block.
                if (CtrlClient.Version(ipAddress) >= 2)
                    GetOSDparameters();
                else
                    RefreshCP();
                return CP.ViewName;
            }
            set
            {
                RefreshCP();
                CP.ViewName = value;
                SaveCP();
            }
        }

        public bool ViewTime
        {
            get
            {
                // Same version split as ViewName: GetOSDparameters from version 2, RefreshCP below
                // that.
                if (CtrlClient.Version(ipAddress) >= 2)
                    GetOSDparameters();
                else
                    RefreshCP();
                return CP.ViewTime;
            }
            set
            {
                RefreshCP();
                CP.ViewTime = value;
                SaveCP();
            }
        }

        public string CameraName
        {
            get
            {
                // For a nonzero version the condition short-circuits, and the name is fetched by
                // GetOSDparameters from version 2 or by RefreshCP below it. For version 0
                // GetOSDparameters runs first inside the condition, and only if it fails does
                // RefreshCP run, since 0 is below 2.
                if (CtrlClient.Version(ipAddress) != 0 || !GetOSDparameters())
                {
                    if (CtrlClient.Version(ipAddress) >= 2)
                        GetOSDparameters();
                    else
                        RefreshCP();
                }
                return CP.CameraName;
            }
            set
            {
                RefreshCP();
                CP.CameraName = value;
                SaveCP();
            }
        }

        #region Параметры управления PTZ

        /// <summary>
        /// PTZ settings are cached strings and an int in the shared block, read and written like
        /// the others.
        /// </summary>
        public string PTZPortName
        {
            get
            {
                RefreshCP();
                return CP.PTZPortName;
            }
            set
            {
                RefreshCP();
                CP.PTZPortName = value;
                SaveCP();
            }
        }

        public string PTZProtocol
        {
            get
            {
                RefreshCP();
                return CP.PTZProtocol;
            }
            set
            {
                RefreshCP();
                CP.PTZProtocol = value;
                SaveCP();
            }
        }

        public int PTZAddress
        {
            get
            {
                RefreshCP();
                return CP.PTZAddress;
            }
            set
            {
                RefreshCP();
                CP.PTZAddress = value;
                SaveCP();
            }
        }
        #endregion
        #region Параметры доступа
        /// <summary>
        /// Access flags share the block too, so saving one of them also sends the cached video
        /// settings.
        /// </summary>
        public bool FreeLiveAccess
        {
            get
            {
                RefreshCP();
                return CP.FreeLiveAccess;
            }
            set
            {
                RefreshCP();
                CP.FreeLiveAccess = value;
                SaveCP();
            }
        }

        public bool FreeArchiveAccess
        {
            get
            {
                RefreshCP();
                return CP.FreeArchiveAccess;
            }
            set
            {
                RefreshCP();
                CP.FreeArchiveAccess = value;
                SaveCP();
            }
        }
        #endregion
        #region Настройки детектора движения
        /// <summary>
        /// Asks once more when the count is 0 or negative. A second failure is passed on to the
        /// caller unchanged.
        /// </summary>
        private int GetCountZone()
        {
            int cnt = CtrlClient.GetCountZone(ipAddress, cameraIndex);
            if (cnt <= 0) //был разрыв соединения
                cnt = CtrlClient.GetCountZone(ipAddress, cameraIndex); //пробуем отправить запрос еще раз
            return cnt;
        }
        /// <summary>
        /// Zone numbers here count from 0. An entry stays null if both attempts return null.
        /// </summary>
        private MotionZone GetMotionZone(int zoneNum) //начинается с 0
        {
            MotionZone z = CtrlClient.GetMotionZone(ipAddress, cameraIndex, zoneNum);
            if (z == null) //был разрыв соединения
                z = CtrlClient.GetMotionZone(ipAddress, cameraIndex, zoneNum); //пробуем отправить запрос еще раз
            return z;
        }
        /// <summary>
        /// Version 15 and above fetches all zones in one request. Older servers get a count and
        /// then one request per zone. A negative count is clamped to 0, giving an empty array
        /// instead of an exception.
        /// </summary>
        public MotionZone[] GetMotionZones()
        {
            if (CtrlClient.Version(ipAddress) >= 15)
            {
                return CtrlClient.GetMotionZones(ipAddress, cameraIndex); //с версии 15
            }
            int cnt = GetCountZone(); //старый метод
            if (cnt < 0) cnt = 0;
            MotionZone[] z = new MotionZone[cnt];
            for (int i = 0; i < cnt; i++)
            {
                z[i] = GetMotionZone(i);
            }
            return z;
        }
        /// <summary>
        /// Retries the delete once if the first call reports failure.
        /// </summary>
        private void DelAllMotionZone()
        {
            if (!CtrlClient.DelAllMotionZone(ipAddress, cameraIndex))
                CtrlClient.DelAllMotionZone(ipAddress, cameraIndex);
        }
        /// <summary>
        /// Numbering here starts at 1. The server's reply is returned as the number the new zone
        /// received.
        /// </summary>
        private int SetMotionZone(MotionZone motionZone) //начинается с 1
        {
            return CtrlClient.SetMotionZone(ipAddress, cameraIndex, motionZone);
        }
        /// <summary>
        /// On servers below version 15, all zones are deleted first, so the i-th zone added is
        /// expected to come back with number i+1, and one retry is made on a mismatch. An empty
        /// array deletes every zone and returns true.
        /// </summary>
        public bool SetMotionZones(MotionZone[] motionZones)
        {
            if (CtrlClient.Version(ipAddress) >= 15)
            {
                return CtrlClient.SetMotionZones(ipAddress, cameraIndex, motionZones); //с версии 15
            }
            bool success = true;
            this.DelAllMotionZone(); //старый метод
            for (int i = 0; i < motionZones.Length; i++)
            {
                // The expected value i+1 holds only because DelAllMotionZone emptied the list
                // before this loop.
                success = this.SetMotionZone(motionZones[i]) == i + 1;
                if (!success)
                    success = this.SetMotionZone(motionZones[i]) == i + 1;
            }
            return success;
        }
        #endregion Конец настроек детектора движения

        /// <summary>
        /// Servers of version 13 or lower report Off without a request.
        /// </summary>
        public WorkState DetectorState
        {
            get
            {
                if (CtrlClient.Version(ipAddress) <= 13)
                    return WorkState.Off;
                return CtrlClient.GetDetectorState(ipAddress, cameraIndex);
            }
        }

        /// Чтение параметров видеокамеры с сервера видеонаблюдения
        public bool LoadAllSettingsCam() {
            // Сброс времени последнего обновления параметров
            CP_RefreshTime = DateTime.MinValue;
            // Resetting CP_RefreshTime makes the next cached getter fetch again instead of
            // returning values from before the load. OSD_RefreshTime is left as is, so the name
            // and flags can still come from cache for up to 10 seconds.
            return CtrlClient.LoadAllSettingsCam(ipAddress, cameraIndex);
        }

        /// Сохранение параметров видеокамеры на сервер видеонаблюдения
        public bool SaveAllSettingsCam()
        {
            // A pass-through to the server call. It sends no CP field values: setters have already
            // written their changes through SaveCP.
            return CtrlClient.SaveAllSettingsCam(ipAddress, cameraIndex);
        }

        /// Сохранение всех параметров видеокамер на сервер видеонаблюдения
        /// <param name="nChannels">Массив 0 или 1 за которыми скрывается опция того, что нужно сохранить</param>
        public bool SaveAllSettingsAllCam(Byte[] nChannels)
        {
            // The nChannels array is passed unchanged together with this channel's address and
            // index.
            return CtrlClient.SaveAllSettingsAllCam(ipAddress, cameraIndex, nChannels);
        }
    }
}
