/*
 * Holds one user's account data and per-channel privileges, and converts them to and from a binary
 * form and XML. Each privilege is a bitmask of 16 longs with one bit per channel, covering 1024
 * channels. SetPrivilege and PrivilegeAvailable map a channel to a word and a bit, and
 * PrivilegeToString renders the set bits as one-based ranges. WriteUserData and the BinaryReader
 * constructor must keep the same field order. The reader treats a stream without privilege words
 * as the older format. Access servers are a set of ServerIP matched by their Value string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using GalvoRia.Users.BaseTypes.Enums;

namespace GalvoRia.Users.BaseTypes
{
	/// <summary>
	/// Данные пользователя системы видеонаблюдения
	/// </summary>
	[Serializable]
	public class UserData : IDisposable
	{
		/// <summary>
		/// Channels at or above this number have no privilege bit; 1024 equals 16 words times 64
		/// bits.
		/// </summary>
		public const int MAX_CHANNEL_COUNT = 1024;
		public const int MAX_PRIVILEGE_LENGTH = 16;

		#region Частные поля

		private UserGroup m_UserGroup = UserGroup.User;

		private string m_login = string.Empty;			// логин пользователя
		private string m_password = string.Empty;		// пароль пользователя
		private string m_fn = string.Empty;
		private string m_sn = string.Empty;
		private string m_ln = string.Empty;
		private DateTime m_lastVisit = DateTime.MinValue;
		private bool m_fdel = false;
		private DateTime m_lastUpdate = DateTime.MinValue;
		private string m_userConfig = "<config/>";

		// доступные сервера
		private HashSet<ServerIP> m_accessServers = new HashSet<ServerIP>();

		/// <summary>
		/// Set only by the BinaryReader constructor; the other constructors leave it at 0.
		/// </summary>
		private int m_version = 0;

		/// <summary>
		/// Bit n%64 of word n/64 grants record control for channel n; the PTZ mask below uses the
		/// same layout.
		/// </summary>
		private long[] m_RecordStateChangeAvailable		= new long[MAX_PRIVILEGE_LENGTH];
		private long[] m_PTZControlAvailable			= new long[MAX_PRIVILEGE_LENGTH];

		#endregion

		#region Конструктор

		public UserData()
			: base()
		{
		}

		/// <summary>
		/// A null or empty config keeps the default "&lt;config/&gt;"; privileges start all zero
		/// and no servers are set.
		/// </summary>
		public UserData(string login, string password, string fn, string sn, string ln, 
			UserGroup userGroup, string userConfig)
			: this()
		{
			m_login = login;
			m_password = password;
			m_fn = fn;
			m_ln = ln;
			m_sn = sn;
			m_UserGroup = userGroup;
			if (!string.IsNullOrEmpty(userConfig))
				m_userConfig = userConfig;
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Версия формата данных
		/// </summary>
		public int Version
		{
			get { return m_version; }
		}

		/// <summary>
		/// Пароль пользователя
		/// </summary>
		[XmlAttribute]
		public string Password
		{
			set { m_password = value; }
			get { return m_password; }
		}

		/// <summary>
		/// Имя
		/// </summary>
		[XmlAttribute]
		public string FN
		{
			set { m_fn = value; }
			get { return m_fn; }
		}

		/// <summary>
		/// Отчество
		/// </summary>
		[XmlAttribute]
		public string SN
		{
			set { m_sn = value; }
			get { return m_sn; }
		}

		/// <summary>
		/// Фамилия
		/// </summary>
		[XmlAttribute]
		public string LN
		{
			set { m_ln = value; }
			get { return m_ln; }
		}

		/// <summary>
		/// Время последнего посещения
		/// </summary>
		[XmlAttribute]
		public DateTime LastVisit
		{
			set { m_lastVisit = value; }
			get { return m_lastVisit; }
		}

		/// <summary>
		/// Пользовательские данные удалены
		/// </summary>
		[XmlAttribute]
		public bool Fdel
		{
			set { m_fdel = value; }
			get { return m_fdel; }
		}

		/// <summary>
		/// Доступные для управления записью каналы
		/// </summary>
		[XmlArray]
		public long[] RecordStateChangeAvailable
		{ 
			set { m_RecordStateChangeAvailable = value; }
			get
			{
				// Pads a shorter array, for example one set by XML deserialization, with zero
				// words up to 16, so indexes 0..15 are always valid for callers.
				if (m_RecordStateChangeAvailable.Length < MAX_PRIVILEGE_LENGTH)
					Array.Resize(ref m_RecordStateChangeAvailable, MAX_PRIVILEGE_LENGTH);
				return m_RecordStateChangeAvailable;
			}
		}

		/// <summary>
		/// Доступные для управления PTZ каналы
		/// </summary>
		[XmlArray]
		public long[] PTZControlAvailable
		{
			set { m_PTZControlAvailable = value; }
			get {
				if (m_PTZControlAvailable.Length < MAX_PRIVILEGE_LENGTH)
					Array.Resize(ref m_PTZControlAvailable, MAX_PRIVILEGE_LENGTH);
				return m_PTZControlAvailable;
			}
		}

		/// <summary>
		/// Writes zeros into the first 16 words of both masks, revoking every channel.
		/// </summary>
		public void ClearAllPrivileges()
		{
			for (int i = 0; i < MAX_PRIVILEGE_LENGTH; ++i)
				m_RecordStateChangeAvailable[i] = 0;

			for (int i = 0; i < MAX_PRIVILEGE_LENGTH; ++i)
				m_PTZControlAvailable[i] = 0;

		}

		/// <summary>
		/// Example: channel 70 maps to word 1 (70/64) and bit 6 (70%64), a mask of 64, and the
		/// result is true when that bit is set. Channels at or above 1024 return false without
		/// touching the array.
		/// </summary>
		public static bool PrivilegeAvailable(int nChannel, long[] Privilege)
		{
			if (nChannel >= MAX_CHANNEL_COUNT)
				return false;

			int nStoreIndex = nChannel / 64;
			// The 1L keeps the shift 64-bit; an int shift would wrap the count at 32.
			long nRecordStateChangeAvailableChannel = 1L << (nChannel % 64);

			return (Privilege[nStoreIndex] & nRecordStateChangeAvailableChannel) != 0;
		}

		/// <summary>
		/// A privilege value outside the two known cases returns false.
		/// </summary>
		public bool PrivilegeAvailable(int nChannel, UserPrivilege Privilege)
		{
			switch (Privilege)
			{
				case UserPrivilege.RecordControl:
					return PrivilegeAvailable(nChannel, m_RecordStateChangeAvailable);

				case UserPrivilege.PTZControl:
					return PrivilegeAvailable(nChannel, m_PTZControlAvailable);
			}
			return false;
		}

		/// <summary>
		/// Sets or clears one channel bit directly in the field, skipping the padding getters.
		/// Example: channel 3 with Available true ORs 8 into word 0, and with false it ANDs word 0
		/// with ~8. Channels at or above 1024 and unknown privileges change nothing.
		/// </summary>
		public void SetPrivilege(int nChannel, UserPrivilege Privilege, bool Available)
		{
			if (nChannel >= MAX_CHANNEL_COUNT)
				return;

			int nStoreIndex = nChannel / 64;
			long nRecordStateChangeAvailableChannel = 1L << (nChannel % 64);

			switch (Privilege)
			{
				case UserPrivilege.RecordControl:
					if (Available)
						m_RecordStateChangeAvailable[nStoreIndex] |= nRecordStateChangeAvailableChannel;
					else
						m_RecordStateChangeAvailable[nStoreIndex] &= ~nRecordStateChangeAvailableChannel;
					break;

				case UserPrivilege.PTZControl:
					if (Available)
						m_PTZControlAvailable[nStoreIndex] |= nRecordStateChangeAvailableChannel;
					else
						m_PTZControlAvailable[nStoreIndex] &= ~nRecordStateChangeAvailableChannel;
					break;
			}
		}


		/// <summary>
		/// Время последнего обновления данных
		/// </summary>
		[XmlAttribute]
		public DateTime LastUpdate
		{
			set { m_lastUpdate = value; }
			get { return m_lastUpdate; }
		}

		/// <summary>
		/// Логин
		/// </summary>
		[XmlAttribute]
		public string Login
		{
			set { m_login = value; }
			get { return m_login; }
		}

		/// <summary>
		///  Группа пользователя
		/// </summary>
		[XmlAttribute]
		public UserGroup CurrentUserGroup
		{
			set { m_UserGroup = value; }
			get { return m_UserGroup; }
		}

		/// <summary>
		/// Конфигурация пользователя
		/// </summary>
		[XmlAttribute]
		public string UserConfig
		{
			set { m_userConfig = value; }
			get { return m_userConfig; }
		}

		/// <summary>
		/// Доступные регистраторы для просмотра
		/// </summary>
		public ServerIP[] AccessServers
		{
			set 
			{
 				// Replaces the whole set. Contains with a comparer is the LINQ linear scan by
 				// Value, so repeated addresses in the input are kept once.
 				if (m_accessServers.Count > 0)
					m_accessServers.Clear();
				foreach (var server in value)
				{
					if (!m_accessServers.Contains(server, new ServerIPComparer()))
						m_accessServers.Add(server);
				}
			}
			get
			{
				// Recreates the set after Dispose has nulled it, so reading still returns an empty
				// array.
				if (m_accessServers == null)
					m_accessServers = new HashSet<ServerIP>();
				
				return m_accessServers.ToArray();
			}
		}

		#endregion

		#region Методы

		/// <summary>
		/// Возвращает полное имя пользователя "Фамилия Имя Отчество"
		/// </summary>
		/// <returns>Полное имя</returns>
		public string FullName()
		{
			return string.Format("{0} {1} {2}", LN, FN, SN);
		}

		/// <summary>
		/// Данные пользователя в виде XML строки
		/// </summary>
		/// <returns>XML строка</returns>
		public override string ToString()
		{
			string strRet = "";

			// XmlSerializer writes only public read-write members, so the get-only Version does
			// not appear in the XML.
			XmlSerializer x = new XmlSerializer(typeof(UserData));
			using (MemoryStream mem = new MemoryStream())
			{
				x.Serialize(mem, this);
				strRet = System.Text.Encoding.UTF8.GetString(mem.ToArray());
			}
			return strRet;
		}

		/// <summary>
		/// Проверка на равенство данных
		/// </summary>
		/// <param name="obj">данные пользователя</param>
		public override bool Equals(object obj)
		{
			UserData other = obj as UserData;
			if (other == null)
				return false;

			// Servers are compared as an unordered set by Value, and privileges are compared word
			// by word; Version is not compared.
			return 
				other.Password == m_password && 
				other.SN == m_sn &&
				other.FN == m_fn &&
				other.LN == m_ln &&
				other.Fdel == m_fdel &&
				other.LastUpdate == m_lastUpdate &&
				other.LastVisit == m_lastVisit &&
				other.Login == m_login &&
				other.CurrentUserGroup == m_UserGroup &&
				other.UserConfig == m_userConfig &&
				IsEqualAccessServers(other.AccessServers) &&
				IsEqualPrivilege(m_RecordStateChangeAvailable, other.RecordStateChangeAvailable) &&
				IsEqualPrivilege(m_PTZControlAvailable, other.PTZControlAvailable);
		}

		/// <summary>
		/// A null mask counts as all zeros, and only the first 16 words are compared.
		/// </summary>
		public static bool IsEqualPrivilege(long[] Privilege1, long[] Privilege2)
		{
			if (Privilege1 == null)
				Privilege1 = new long[MAX_PRIVILEGE_LENGTH];
			if (Privilege2 == null)
				Privilege2 = new long[MAX_PRIVILEGE_LENGTH];

			for (int i = 0; i < MAX_PRIVILEGE_LENGTH; ++i)
				if (Privilege1[i] != Privilege2[i])
					return false;

			return true;

		}

		/// <summary>
		/// Scans channels 0..1023 and tracks the current run of set bits in nRangeStart..nRangeEnd.
		/// nRangeEnd starts at -2 so that channel 0 always opens a new run. Output is one-based:
		/// bits 0, 1, 2 and 5 give "1-3,6". A run ended by a clear bit is flushed with a trailing
		/// comma. When no bits are set, the result is "-".
		/// </summary>
		public static string PrivilegeToString(long[] Privilege)
		{
			string strResult = string.Empty;
			int nRangeStart = -1;
			int nRangeEnd = -2;

			for (int i = 0; i < MAX_CHANNEL_COUNT; ++i)
			{
				if(PrivilegeAvailable(i, Privilege))
				{
					if (i == nRangeEnd + 1)
						++nRangeEnd;
					else
						nRangeStart = nRangeEnd = i;
				}
				else if (nRangeStart >= 0)
				{
					if (nRangeStart == nRangeEnd)
						strResult += (nRangeStart + 1).ToString() + ",";
					else
						strResult += (nRangeStart + 1).ToString() + "-" + (nRangeEnd + 1).ToString() + ",";
					nRangeStart = nRangeEnd = -1;
				}
			}
			// A run reaching channel 1023 is still open here and is written without a comma;
			// otherwise the last trailing comma is removed.
			if (nRangeStart >= 0)
			{
				if (nRangeStart == nRangeEnd)
					strResult += (nRangeStart + 1).ToString();
				else
					strResult += (nRangeStart + 1).ToString() + "-" + (nRangeEnd + 1).ToString();
			}
			else if (strResult != string.Empty)
				strResult = strResult.Remove(strResult.Length - 1);
			else
				strResult = "-";

			return strResult;
		}

		/// <summary>
		/// Null or empty input returns null; otherwise the result is the server values joined by
		/// commas.
		/// </summary>
		public static string AccessServersToString(ServerIP[] serverIP)
		{
			if (serverIP == null || serverIP.Length == 0)
				return null;

			string strResult = string.Empty;
			foreach (ServerIP server in serverIP)
				strResult += server.Value + ",";

			if (strResult != string.Empty)
				strResult = strResult.Remove(strResult.Length - 1);
			else
				strResult = "-";

			return strResult;
		}
		/// <summary>
		/// Ignores order: the lengths must match, and each given server must match a stored one by
		/// Value, so a repeated entry in the argument can pair with the same stored server.
		/// </summary>
		public bool IsEqualAccessServers(ServerIP[] serverIP)
		{
			if (serverIP == null)
				return m_accessServers.Count == 0;
			if (serverIP.Length != m_accessServers.Count)
				return false;
			foreach (ServerIP srv in serverIP)
			{
				if (!m_accessServers.Contains(srv, new ServerIPComparer()))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Генерация HASH кода объекта
		/// </summary>
		/// <returns>HASH код объекта</returns>
		/// <remarks>Переопределен для правильного ведения фильтра</remarks>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion

		#region Сериализация и десериализация
		/// <summary>
		/// Конструктор для восстановления данных пользователя из бинарного потока
		/// </summary>
		/// <param name="reader">Бинарный поток</param>
		public UserData(BinaryReader reader, int version = -1)
		{
			// Reads fields in exactly the order WriteUserData writes them; changing one side alone
			// shifts every later field.
			Login = reader.ReadString();
			Password = reader.ReadString();
			FN = reader.ReadString();
			SN = reader.ReadString();
			LN = reader.ReadString();
			Fdel = reader.ReadBoolean();
			long vst = reader.ReadInt64();
			LastVisit = DateTime.FromBinary(vst);
			vst = reader.ReadInt64();
			LastUpdate = DateTime.FromBinary(vst);
			CurrentUserGroup = (UserGroup)reader.ReadByte();
			UserConfig = reader.ReadString();
			// A negative count is treated as zero servers.
			int serversCount = reader.ReadInt32();
			if (serversCount < 0)
				serversCount = 0;
			ServerIP[] servers = new ServerIP[serversCount];
			for (int i = 0; i < serversCount; ++i)
				servers[i] = new ServerIP(reader.ReadString());
			AccessServers = servers;
			// Version 0 means the stream has no privilege words. Any other version reads 16 record
			// words. If that read throws, for example at end of stream, the record words are
			// zeroed and the version becomes 0. The default -1 becomes 1 once the record words are
			// read. A failure while reading the PTZ words zeroes only those words.
			if (version != 0)
			{
				try
				{
					for (int i = 0; i < MAX_PRIVILEGE_LENGTH; ++i)
						m_RecordStateChangeAvailable[i] = reader.ReadInt64();

					if (version < 0)
						version = 1;

					try
					{
						for (int i = 0; i < MAX_PRIVILEGE_LENGTH; ++i)
							m_PTZControlAvailable[i] = reader.ReadInt64();
					}
					catch
					{
						for (int i = 0; i < MAX_PRIVILEGE_LENGTH; ++i)
							m_PTZControlAvailable[i] = 0;
					}
				}
				catch
				{
					for (int i = 0; i < MAX_PRIVILEGE_LENGTH; ++i)
						m_RecordStateChangeAvailable[i] = 0;
					version = 0;
				}
			}

			m_version = version;
		}


		/// <summary>
		/// Восстановление данных пользователя из бинарного потока
		/// </summary>
		/// <param name="buf">Массив байтов с бинарными данными</param>
		/// <returns>Данные пользователя</returns>
		public static UserData ByteArrayToUserData(byte[] buf)
		{
			// Any failure, including a null buffer or truncated data, returns null instead of
			// throwing. The default version -1 makes the reader try to read privilege words.
			try
			{
				using (MemoryStream inputStream = new MemoryStream(buf))
				{
					BinaryReader inputReader = new BinaryReader(inputStream);

					return new UserData(inputReader);
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Writes the layout the BinaryReader constructor reads: length-prefixed strings, dates as
		/// DateTime.ToBinary longs, the group as one byte, the server count followed by the server
		/// values, then 16 record words and 16 PTZ words.
		/// </summary>
		public void WriteUserData(BinaryWriter writer)
		{
			writer.Write(Login);
			writer.Write(Password);
			writer.Write(FN);
			writer.Write(SN);
			writer.Write(LN);
			writer.Write(Fdel);
			long valueToWrite = LastVisit.ToBinary();
			writer.Write(valueToWrite);
			valueToWrite = LastUpdate.ToBinary();
			writer.Write(valueToWrite);
			writer.Write((byte)CurrentUserGroup);
			writer.Write(UserConfig);
			int nServerCount = 0;
			// Once Dispose has nulled the set, the count is written as zero; each AccessServers
			// read builds a new array.
			if (m_accessServers != null)
				nServerCount = AccessServers.Count();
			writer.Write(nServerCount);
			if (nServerCount > 0)
			{
				for(int i = 0; i < nServerCount; ++i)
					writer.Write(AccessServers[i].Value);
			}
			// The getters pad short arrays, so each loop writes exactly 16 longs.
			for (int i = 0; i < MAX_PRIVILEGE_LENGTH; ++i)
				writer.Write(RecordStateChangeAvailable[i]);
			for (int i = 0; i < MAX_PRIVILEGE_LENGTH; ++i)
				writer.Write(PTZControlAvailable[i]);
		}

		/// <summary>
		/// Сериализация объекта данных пользователя в массив байтов
		/// </summary>
		/// <returns>Массив байтов</returns>
		public byte[] ToByteArray()
		{
			byte[] res = null;

			using (MemoryStream outputStream = new MemoryStream())
			{
				BinaryWriter outputWriter = new BinaryWriter(outputStream);

				WriteUserData(outputWriter);
				res = outputStream.ToArray();
			}
			return res;
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Empties and nulls the server set; the AccessServers getter recreates it when it is read.
		/// </summary>
		public void Dispose()
		{
			if (m_accessServers != null)
			{
				m_accessServers.Clear();
				m_accessServers = null;
			}
		}

		#endregion
	}

	/// <summary>
	/// Wraps a server address string; Equals compares that string, but GetHashCode is
	/// reference-based.
	/// </summary>
	[Serializable]
	public class ServerIP
	{
		private string strIP = "";
		public ServerIP()
		{
		}

		public ServerIP(string server)
		{
			strIP = server;
		}
		
		[XmlAttribute]
		public string Value
		{
			get { return strIP; }
			set { strIP = value; }
		}

		/// <summary>
		/// Returns an empty string if XML serialization throws.
		/// </summary>
		public override string ToString()
		{
			string strRet = "";
			try
			{

				XmlSerializer x = new XmlSerializer(typeof(ServerIP));
				using (MemoryStream mem = new MemoryStream())
				{
					x.Serialize(mem, this);
					strRet = System.Text.Encoding.UTF8.GetString(mem.ToArray());
				}
			}
			catch (Exception)
			{
			}
			return strRet;
		}

		public override bool Equals(object obj)
		{
			ServerIP other = obj as ServerIP;
			if (other == null)
				return false;

			return
				other.strIP == strIP; 
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}


	#region ServerIPComparer
	/// <summary>
	/// Matches ServerIP by Value; the LINQ Contains scans in UserData call only its Equals.
	/// </summary>
	public class ServerIPComparer : IEqualityComparer<ServerIP>
	{
		public bool Equals(ServerIP x, ServerIP y)
		{
			return x.Value == y.Value;
		}

		public int GetHashCode(ServerIP obj)
		{
			return obj.GetHashCode();
		}
	}
	#endregion
}
