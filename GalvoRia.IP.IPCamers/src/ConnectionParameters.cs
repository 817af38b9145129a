/*
 * Builds a hardware fingerprint of the local Windows machine from WMI queries and an environment
 * variable, and defines the per-camera connection record with its text format. Each record
 * serializes to one line of fields separated by '←' and ended by '↕'. ListToString renumbers and
 * joins records, and ListFromString splits them back; both route the text through CryptoManager
 * when asked or once an activation key is set. ComputerInfo's byte form is what CryptoManager
 * hashes into a key. URL helpers check and mask the combined main/sub address used by the RTSP_URL
 * type, and plugin helpers map five types to display names and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvoRia.Realtime.BaseTypes.Enums;
using GalvoRia.IP.IPCamers.Enums;

namespace GalvoRia.IP.IPCamers
{
    /// <summary>
    /// Machine identity plus a channel count. CryptoManager.SetSecret hashes the output of
    /// ToByteArray into a key, so changing any field's content or the write order changes that key.
    /// </summary>
    public struct ComputerInfo
    {
        public string installDate { get; set; }
        public string windowsProductID { get; set; }
        public string motherBoardManufacturer { get; set; }
        public string motherBoardModel { get; set; }
        public string cpuModel { get; set; }
        public string diskId { get; set; }
        public int TotalChannels;

        /// <summary>
        /// Reads the fields in exactly the order Write emits them: the count first, then six
        /// length-prefixed strings. A stream written in any other order would put values in the
        /// wrong fields or throw at end of stream.
        /// </summary>
        public static ComputerInfo Read(System.IO.BinaryReader reader)
        {
            return new ComputerInfo() { TotalChannels = reader.ReadInt32(), installDate = reader.ReadString(), windowsProductID = reader.ReadString(), motherBoardManufacturer = reader.ReadString(), motherBoardModel = reader.ReadString(), cpuModel = reader.ReadString(), diskId = reader.ReadString() };
        }

        /// <summary>
        /// Every string must be non-null, because BinaryWriter.Write(string) throws on null. Each
        /// string is written with a length prefix, which lets Read find where it ends.
        /// </summary>
        public static void Write(ComputerInfo ci, System.IO.BinaryWriter writer)
        {
            writer.Write(ci.TotalChannels);
            writer.Write(ci.installDate);            
            writer.Write(ci.windowsProductID);
            writer.Write(ci.motherBoardManufacturer);
            writer.Write(ci.motherBoardModel);
            writer.Write(ci.cpuModel);
            writer.Write(ci.diskId);
        }

        public byte[] ToByteArray()
        {
            byte[] res;
            // The bytes are copied out inside the using block, before the memory stream is
            // disposed.
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
                ComputerInfo.Write(this, writer);
                res = stream.ToArray();
            }
            return res;
        }
    }

    public class ComputerInfoManager
    {
        /// <summary>
        /// Fills each identity field from the first WMI object a query returns, except installDate,
        /// which keeps the last object's value. A query that returns no objects leaves its field
        /// null, and cpuModel is null when the environment variable is absent.
        /// </summary>
        public static ComputerInfo GetComputerInfo()
        {
            ComputerInfo ci = new ComputerInfo();

            // Operating System Information
            System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT InstallDate FROM Win32_OperatingSystem");

            // There is no break here, so with several objects the last one's install date wins.
            foreach (System.Management.ManagementObject share in searcher.Get())
            {
                ci.installDate = share["InstallDate"].ToString();
            }

            // Operating System Information
            System.Management.ManagementObjectSearcher searcherOs = new System.Management.ManagementObjectSearcher("SELECT SerialNumber FROM Win32_OperatingSystem");

            foreach (System.Management.ManagementObject share in searcherOs.Get())
            {
                ci.windowsProductID = share["SerialNumber"].ToString();
                // The break keeps only the first operating system object.
                break;
            }

            // Motherboard Information

            try
            {
                // If the baseboard query throws, the catch falls back to the computer-system
                // class's Manufacturer and Model. This includes a NullReferenceException when
                // Manufacturer or Product is null and ToString is called on it. The fallback query
                // itself is not guarded.
                System.Management.ManagementObjectSearcher searcherMother = new System.Management.ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_BaseBoard");

                foreach (System.Management.ManagementObject share in searcherMother.Get())
                {
                    ci.motherBoardManufacturer = share["Manufacturer"].ToString();
                    ci.motherBoardModel = share["Product"].ToString();
                    break;
                }
            }
            catch
            {
                System.Management.ManagementObjectSearcher searcherMother = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");

                foreach (System.Management.ManagementObject share in searcherMother.Get())
                {
                    ci.motherBoardManufacturer = share["Manufacturer"].ToString();
                    ci.motherBoardModel = share["Model"].ToString();
                    break;
                }
            }
            // Disk drive Information
            System.Management.ManagementObjectSearcher searcherDisk = new System.Management.ManagementObjectSearcher("SELECT SerialNumber FROM Win32_DiskDrive");

            foreach (System.Management.ManagementObject share in searcherDisk.Get())
            {
                // Only the first drive is used. If its SerialNumber is null, ToString throws and
                // the catch stores a placeholder of 20 characters of code 10 instead.
                // StardardSecret in CryptoManager repeats this same rule.
                try
                {
                    ci.diskId = share["SerialNumber"].ToString();
                    break;
                }
                catch (NullReferenceException)
                {
                    ci.diskId = String.Empty.PadRight(20, (char)10);
                    break;
                }
            }

            // Processor Information
            ci.cpuModel = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
            return ci;
        }
    }    

    /// <summary>
    /// Class that contains connection parameters for the specified device
    /// </summary>
    public class ConnectionParameters
    {
        /// <summary>
        /// IP and camera number if has several connections
        /// </summary>
        string m_IP;
        /// <summary>
        /// The ushort constructor widens its ports into these ints, so values stay in 0..65535 only
        /// when set through that constructor.
        /// </summary>
        int m_HttpPort, m_RtspPort, m_DevicePort;
        /// <summary>
        /// UserName 
        /// </summary>
        string m_Login;
        /// <summary>
        /// Password 
        /// </summary>
        string m_Password;
        /// <summary>
        /// Number of channel on specific address
        /// </summary>
        int m_ChannelNum;
        bool m_SupportSubChannel;
        bool m_InputAudio;
        GalvoRia.IP.IPCamers.Enums.IPCameraType m_IpCameraType;

        /// <summary>
        /// Defaults to NetworkCamera. Only the channelType constructor or CurrentChannelType
        /// changes it, and it is left out of ToString, FromString, Equals and GetHashCode.
        /// </summary>
        GalvoRia.Realtime.BaseTypes.Enums.ChannelType m_Type = GalvoRia.Realtime.BaseTypes.Enums.ChannelType.NetworkCamera;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConnectionParameters(int ChannelNum, string IP, string Login, string Password, IPCameraType IPCameraType, int HttpPort, int RtspPort, int DevicePort, bool SupportSubChannel, bool InputAudio)
        {
            m_ChannelNum = ChannelNum;
            m_IP = IP;
            m_HttpPort = HttpPort;
            m_RtspPort = RtspPort;
            m_DevicePort = DevicePort;
            m_Login = Login;
            m_Password = Password;
            m_IpCameraType = IPCameraType;
            m_SupportSubChannel = SupportSubChannel;
            m_InputAudio = InputAudio;
        }

        /// <summary>
        /// The chained constructor runs first and leaves m_Type at its default, so the assignment
        /// below is what applies channelType.
        /// </summary>
        public ConnectionParameters(ChannelType channelType, int ChannelNum, string IP, string Login, string Password, IPCameraType IPCameraType, ushort HttpPort, ushort RtspPort, ushort DevicePort, bool SupportSubChannel, bool InputAudio)
            : this(ChannelNum, IP, Login, Password, IPCameraType, (int)HttpPort, (int)RtspPort, (int)DevicePort, SupportSubChannel, InputAudio)
        {
            m_Type = channelType;
        }

        #region PropertyDefinition
        public ChannelType CurrentChannelType
        {
            set
            {
                m_Type = value;
            }
            get
            {
                return m_Type;
            }
        }

        

       
        /// <summary>
        /// Device number at Ip address
        /// </summary>
        public int ChannelNum
        {
            get
            {
                return m_ChannelNum;
            }
            set           
            {
                m_ChannelNum = value;
            }
        }
        /// <summary>
        /// Ip Camera
        /// </summary>
        public string IP
        {
            get
            {
                return m_IP;
            }
            set
            {
                m_IP = value;
            }
        }
        public int HttpPort { get { return m_HttpPort; } set { m_HttpPort = value; } }
        public int RtspPort { get { return m_RtspPort; } set { m_RtspPort = value; } }
        public int DevicePort { get { return m_DevicePort; } set { m_DevicePort = value; } }
        /// <summary>
        /// Login for access to Ip Camera
        /// </summary>
        public string Login
        {
            get
            {
                return m_Login;
            }
            set
            {
                m_Login = value;
            }
        }
        /// <summary>
        /// Password for access to Ip Camera
        /// </summary>
        public string Password
        {
            get
            {
                return m_Password;
            }
            set
            {
                m_Password = value;
            }
        }
        /// <summary>
        /// Ip Camera type
        /// </summary>
        public IPCameraType IpCameraType
        {
            get
            {
                return m_IpCameraType;
            }
            set
            {
                m_IpCameraType = value;
            }
        }
      
   
        public bool SupportSubChannel
        {
            get { return m_SupportSubChannel; }
            set { m_SupportSubChannel = value; }
        }
        public bool InputAudio
        {
            get { return m_InputAudio; }
            set { m_InputAudio = value; }
        }
        #endregion

        #region Override Functions

        /// <summary>
        /// Convert parameters into string of parameters
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // FromString reads fields by position in this order: 0 channel, 1 camera type name, 2
            // IP, 3 login, 4 password, 5 to 7 the HTTP, RTSP and device ports, 8 and 9 the two
            // flags. Any value containing '←' or '↕' shifts the fields and breaks parsing.
            return String.Format("{0}←{1}←{2}←{3}←{4}←{5}←{6}←{7}←{8}←{9}↕", ChannelNum, IpCameraType, IP, Login, Password, HttpPort, RtspPort, DevicePort, SupportSubChannel, InputAudio);
        }

        /// <summary>
        /// Build parameters from string 
        /// </summary>
        /// <returns></returns>
        public static ConnectionParameters FromString(String InputString)
        {
            String[] split = InputString.Replace("↕", String.Empty).Split('←');
            return new ConnectionParameters(Convert.ToInt32(split[0]), split[2], split[3], split[4], (IPCameraType)Enum.Parse(typeof(IPCameraType), split[1]), Convert.ToInt32(split[5]), Convert.ToInt32(split[6]), Convert.ToInt32(split[7]), Convert.ToBoolean(split[8]), Convert.ToBoolean(split[9]));
        }

        /// <summary>
        /// Convert list of ConnectionParameters into string of parameters
        /// </summary>
        public static string ListToString(List<ConnectionParameters> listConnParams, bool encrypt = false)
        {
            String res = String.Empty;
            int Num = 0;
            foreach (ConnectionParameters connParam in listConnParams)
            {
                // Renumbers the caller's own objects in place to 0, 1, 2 and so on by list
                // position, overwriting whatever ChannelNum they held.
                connParam.ChannelNum = Num;
                Num++;
                res += connParam.ToString();
            }
            // Encryption runs when requested, or whenever an activation key has been set. With
            // encrypt false, CryptoManager.Encrypt applies only the activation round trip.
            if (encrypt || CryptoManager.NeedCheckActivationKey)
            {
                res = CryptoManager.Encrypt(res, encrypt);
            }
            return res;
        }

        /// <summary>
        /// Convert string of parameters into list of ConnectionParameters
        /// </summary>
        public static List<ConnectionParameters> ListFromString(String IPConfiguration, bool decrypt = false)
        {
            // Uses the same condition as ListToString to decide whether the text goes through
            // CryptoManager.Decrypt before splitting.
            if (decrypt || CryptoManager.NeedCheckActivationKey)
            {
                IPConfiguration = CryptoManager.Decrypt(IPConfiguration, decrypt);
            }
            // RemoveEmptyEntries drops the empty piece after the final '↕', so n records give n
            // pieces. An empty or fully failed decryption gives an empty list.
            String[] arrConnParams = IPConfiguration.Split(new String[] { "↕" }, StringSplitOptions.RemoveEmptyEntries);
            List<ConnectionParameters> res = new List<ConnectionParameters>();
            int Num = 0;
            foreach (String param in arrConnParams)
            {
                // A record that fails to parse is skipped silently and does not use up a number.
                // Example: with three records and a malformed middle one, the result holds two
                // records numbered 0 and 1.
                try
                {
                    ConnectionParameters connParam = FromString(param);
                    connParam.ChannelNum = Num;
                    Num++;
                    res.Add(connParam);
                }
                catch
                {

                }
            }
            return res;
        }

        /// <summary>
        /// Compares the connection fields only and ignores ChannelNum and CurrentChannelType. The
        /// same camera stored at two channel positions therefore compares equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter cannot be cast to ConnectionParameters return false.
            ConnectionParameters cp = obj as ConnectionParameters;
            if ((object)cp == null)
            {
                return false;
            }

            return (this.IpCameraType == cp.IpCameraType)
                && (this.IP == cp.IP)
                && (this.Login == cp.Login)
                && (this.Password == cp.Password)
                && (this.HttpPort == cp.HttpPort)
                && (this.RtspPort == cp.RtspPort)
                && (this.DevicePort == cp.DevicePort)
                && (this.SupportSubChannel == cp.SupportSubChannel)
                && (this.InputAudio == cp.InputAudio);
        }

        /// <summary>
        /// Typed overload with the same field list as Equals(object). Both overloads must stay in
        /// step with GetHashCode.
        /// </summary>
        public bool Equals(ConnectionParameters obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            return (this.IpCameraType == obj.IpCameraType)
                && (this.IP == obj.IP)
                && (this.Login == obj.Login)
                && (this.Password == obj.Password)
                && (this.HttpPort == obj.HttpPort)
                && (this.RtspPort == obj.RtspPort)
                && (this.DevicePort == obj.DevicePort)
                && (this.SupportSubChannel == obj.SupportSubChannel)
                && (this.InputAudio == obj.InputAudio);
        }

        /// <summary>
        /// Mixes in the same nine fields that Equals compares. Before adding each field's hash, the
        /// running value is multiplied by a fixed constant. Null strings add nothing, and int
        /// overflow wraps in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 397;
            hash *= 397;
            hash += this.IpCameraType.GetHashCode();
            hash *= 397;
            if (IP != null)
                hash += IP.GetHashCode();
            hash *= 397;
            if (Login != null)
                hash += Login.GetHashCode();
            hash *= 397;
            if (Password != null)
                hash += Password.GetHashCode();
            hash *= 397;
            hash += this.HttpPort.GetHashCode();
            hash *= 397;
            hash += this.RtspPort.GetHashCode();
            hash *= 397;
            hash += this.DevicePort.GetHashCode();
            hash *= 397;
            hash += this.SupportSubChannel.GetHashCode();
            hash *= 397;
            hash += this.InputAudio.GetHashCode();
            return hash;
        }

        private static string AddressByUrl(string value)
        {
            value = value.ToLower();
            if (!(value.StartsWith("rtsp://") || value.StartsWith("http://")))
                return null;
            value = value.Substring(7);
            int pos = value.IndexOf('/');
            // A '/' directly after the scheme, or no '/' at all, means there is no host followed
            // by a path, so the result is null.
            if (pos <= 0)
                return null;
            value = value.Substring(0, pos);
            pos = value.IndexOf('@');
            if (pos > 0)
                value = value.Substring(pos + 1);
            pos = value.IndexOf(':');
            if (pos > 0)
                value = value.Substring(0, pos);

            return value;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which fills errorMessage with
        /// user-facing text. The checks are: main URL blank, main URL without a host, and then,
        /// only when the sub-stream is enabled, sub URL blank, sub URL without a host, or hosts
        /// that differ. On success errorMessage is null. subUrl is not examined when
        /// supportsSubChannel is false.
        /// </summary>
        public static bool CheckUrls(string mainUrl, string subUrl, bool supportsSubChannel, out string errorMessage)
        {
            if (String.IsNullOrWhiteSpace(mainUrl))
            {
                errorMessage = "Строка подключения основного потока не может быть пустой";
                return false;
            }
            string ipMain = AddressByUrl(mainUrl);
            if (ipMain == null)
            {
                errorMessage = "Строка подключения основного потока некорректна";
                return false;
            }

            if (supportsSubChannel)
            {
                if (String.IsNullOrWhiteSpace(subUrl))
                {
                    errorMessage = "Строка подключения субпотока не может быть пустой, если задан прием субпотока";
                    return false;
                }
                string ipSub = AddressByUrl(subUrl);
                if (ipSub == null)
                {
                    errorMessage = "Строка подключения субпотока некорректна";
                    return false;
                }

                // Both hosts are already lowercased by AddressByUrl, so the case-insensitive
                // compare only repeats that.
                if (String.Compare(ipMain, ipSub, true) != 0)
                {
                    errorMessage = "IP-адреса основного потока и субпотока не совпадают";
                    return false;
                }
            }
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// ConnectionParameters from specific Url address with correct IP
        /// </summary>
        public static ConnectionParameters ConnectionParametersByUrls(int channelNum, string mainUrl, string subUrl, bool supportsSubChannel, bool supportsAudio, out string errorMessage)
        {
            if (!CheckUrls(mainUrl, subUrl, supportsSubChannel, out errorMessage))
                return null;

            // For this type, the IP field stores both URLs joined by '↔', with an empty login and
            // password and zero ports. Any credentials stay inside the URLs, and IPAddress later
            // splits on the same '↔'.
            return new ConnectionParameters(ChannelType.NetworkCamera, channelNum, mainUrl + "↔" + subUrl, "", "", IPCameraType.RTSP_URL, 0, 0, 0, supportsSubChannel, supportsAudio);
        }
        #endregion
        /// <summary>
        /// Gives display names for five camera types; every other value shows its enum name.
        /// PluginTypeByPluginName must map the same five names back.
        /// </summary>
        public static string PluginNameByPluginType(IPCameraType camType)
        {
            switch (camType)
            {
                case IPCameraType.RVi_Dahua_:
                    return "RVi(Dahua)";
                case IPCameraType.RVi_HikVision_:
                    return "RVi(HikVision)";
                case IPCameraType.LTV_E:
                    return "LTV E-серия";
                case IPCameraType.LTV_T:
                    return "LTV T-серия";
                case IPCameraType.LTV_M:
                    return "LTV M-серия";
                default:
                    return camType.ToString();
            }
        }

        /// <summary>
        /// Throws from Enum.Parse when the text is not an IPCameraType name.
        /// </summary>
        public static string PluginNameByPluginType(string camType)
        {
            return PluginNameByPluginType((IPCameraType)Enum.Parse(typeof(IPCameraType), camType));
        }

        /// <summary>
        /// Reverses PluginNameByPluginType as text. Any unmatched name comes back unchanged, so
        /// plain enum names pass straight through.
        /// </summary>
        public static string PluginTypeByPluginName(string camType)
        {
            switch (camType)
            {
                case "LTV T-серия":
                    return IPCameraType.LTV_T.ToString();
                case "LTV E-серия":
                    return IPCameraType.LTV_E.ToString(); 
                case "LTV M-серия":
                    return IPCameraType.LTV_M.ToString(); 
                case "RVi(Dahua)":
                    return IPCameraType.RVi_Dahua_.ToString(); 
                case "RVi(HikVision)":
                    return IPCameraType.RVi_HikVision_.ToString(); 
                default:
                    return camType;
            }
        }
        /// <summary>
        /// Throws when camType is neither one of the five display names nor an enum name.
        /// </summary>
        public static IPCameraType PluginTypeByPluginName_(string camType)
        {
            camType = PluginTypeByPluginName(camType);
            return (IPCameraType)Enum.Parse(typeof(IPCameraType), camType);
        }

        static string PureUrl(string value)
        {
            int pos = value.IndexOf('@');
            if (pos <= 0)
                return value;
            return value.Substring(0,7)+ "***" + value.Substring(pos);
        }

        /// <summary>
        /// Rewrites only RTSP_URL addresses; others pass through. The combined address is
        /// lowercased, split on '↔', and each half is masked. If the split gives fewer than two
        /// parts, or the address is null, the catch turns the exception into null.
        /// </summary>
        public static string IPAddress(IPCameraType type, string address)
        {
            if (type != IPCameraType.RTSP_URL)
                return address;
            try
            {
                var cells = address.ToLower().Split(new string[] { "↔" }, StringSplitOptions.None);
                return PureUrl(cells[0]) + "↔" + PureUrl(cells[1]);
            }
            catch
            {
                return null;
            }
        }

        public static string IPAddress(ConnectionParameters connParam)
        {
            return IPAddress(connParam.IpCameraType, connParam.IP);
        }

    }
}
