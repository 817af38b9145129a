/*
 * Runs one background connection per access address to the archive reader port, keeping each
 * reachable server's configuration and fill table current. LookFor maps a server to its access
 * address and adds it to an existing LookForReader, or creates one. Its thread connects, sends
 * Open with the login bytes, stores the version and server configs, then polls GetFillArchInfo.
 * Each server is a ServerUnit, which stores its fill buffer, raises OnChangeFilling and restarts
 * renders on reconnect. The thread ends when the service flag for its address is cleared, then
 * closes and unregisters itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

using GalvoRia.BaseClient;
using GalvoRia.BaseClient.Enums;
using GalvoRia.Rtp;
using GalvoRia.Archive.ReaderBase;
using GalvoRia.Archive.ReaderBase.Enums;
using GalvoRia.Archive.ReaderBase.Structs;
using GalvoRia.Archive.ReaderClient.Interfaces;

namespace GalvoRia.Archive.ReaderClient
{
	public class LookForReader : IDisposable
	{
		/// <summary>
		/// Fixed index passed to RtpClient when this reader's user is added and removed.
		/// </summary>
		private static int server_inx = 1;

		/// <summary>
		/// Registry of readers keyed by access address; LookFor adds entries, and each reader's
		/// thread removes its own entry when it exits.
		/// </summary>
		private static Dictionary<int, LookForReader> m_LookForReaders = new Dictionary<int, LookForReader>();
		/// <summary>
		/// Lets SetEvent cut short the one-second wait after a failed connect.
		/// </summary>
		internal AutoResetEvent m_Event = new AutoResetEvent(false);

		/// <summary>
		/// Units this reader serves, keyed by server index; in retranslator mode the fill reply is
		/// handed out by these keys.
		/// </summary>
		internal Dictionary<byte, ServerUnit> m_MyServerUnits = new Dictionary<byte, ServerUnit>();

		private bool m_Connected = false;

		private ReaderChannel ReaderChannel;
		private byte[] id;

		/// <summary>
		/// Servers reached through the same access address share one reader and one connection.
		/// </summary>
		public static void LookFor(int ipAddressInt, string Login)
		{
			int accessIpAddress;
			ClientService.ViaRetranslator(ipAddressInt, out accessIpAddress);
			lock (m_LookForReaders)
			{
				if (m_LookForReaders.ContainsKey(accessIpAddress))
				{
					m_LookForReaders[accessIpAddress].AddServer(ipAddressInt);
				}
				else
				{
					m_LookForReaders.Add(accessIpAddress, new LookForReader(ipAddressInt, Login));
				}
			}
		}

		/// <summary>
		/// The thread starts last, after the login bytes are set, because the first Open request
		/// sends them.
		/// </summary>
		private LookForReader(int ipAddressInt, string Login)
		{
			AddServer(ipAddressInt);
			ReaderChannel = new ReaderChannel(ipAddressInt, -1, Login, true);
			SetLogin(Login);
			ClientService.RunLookForService(ReaderChannel.accessIpAddress);
			Thread thread = new Thread(ArchiveThreadCycle);
			thread.Start();
		}

		/// <summary>
		/// Looks the reader up by registry key, so only an access address finds one; the new login
		/// is used at the next Open.
		/// </summary>
		public static void SetLogin(int ipAddressInt, string Login)
		{
			lock (m_LookForReaders)
			{
				if (m_LookForReaders.ContainsKey(ipAddressInt))
				{
					m_LookForReaders[ipAddressInt].SetLogin(Login);
				}
			}
		}

		public void SetLogin(string Login)
		{
			id = ClientService.StringToByteArray(Login);
		}

		/// <summary>
		/// Reuses the unit already registered for this address in ReaderChannel.ServerUnits, or
		/// registers a new one, then records it under its server index; an index already present
		/// keeps its first unit.
		/// </summary>
		private void AddServer(int ipAddressInt)
		{
			ServerUnit unit;
			lock (ReaderChannel.ServerUnits)
			{
				if (ReaderChannel.ServerUnits.ContainsKey(ipAddressInt))
				{
					unit = ReaderChannel.ServerUnits[ipAddressInt];
				}
				else
				{
					unit = new ServerUnit(ipAddressInt);
					ReaderChannel.ServerUnits.Add(ipAddressInt, unit);
				}
			}
			byte inx = ClientService.ServerIndexByAddress(ipAddressInt);
			lock (m_MyServerUnits)
			{
				if (!m_MyServerUnits.ContainsKey(inx))
				{
					m_MyServerUnits.Add(inx, unit);
				}
			}
		}

		public static void SetEvent(int accessIpAddress)
		{
			lock (m_LookForReaders)
			{
				if (m_LookForReaders.ContainsKey(accessIpAddress))
				{
					m_LookForReaders[accessIpAddress].m_Event.Set();
				}
			}
		}

		/// <summary>
		/// Rejects replies shorter than 17 bytes with -1. A reply of exactly 17 bytes reports
		/// version 0; a longer one takes byte 17. Either way, SetVersion marks the server
		/// connected.
		/// </summary>
		private static int CheckVersion(int ipAddressInt, byte[] buf)
		{
			if (buf == null) return -1;
			int len = buf.Length;
			if (len < 17) return -1;
			byte version = 0;
			if (len > 17)
			{
				version = buf[17];
			}
			ServerConfiguration.SetVersion(ipAddressInt, version);
			return version;
		}

		private void SetConnected(bool Connected)
		{
			m_Connected = Connected;
			lock (m_MyServerUnits)
			{
				foreach (ServerUnit unit in m_MyServerUnits.Values)
				{
					unit.SetConnected(Connected);
				}
			}
		}

		private void ArchiveThreadCycle()
		{
			int version;
			byte[] result;
			RetranslatorConfig RetranslatorConfig = RetranslatorConfig.DefaultRetranslatorConfig;
			bool request = true;
			DateTime requestTime = DateTime.Now;
			while (ClientService.RunLookForServices[ReaderChannel.accessIpAddress])
			{
				// A dropped socket forces the reconnect path below.
				if (ReaderChannel.client == null || !ReaderChannel.client.Connected)
				{
					SetConnected(false);
				}
				if (!m_Connected)
				{
					if (ReaderChannel.client != null)
						ReaderChannel.Close();
					m_Event.Reset();
					// Reset before connecting, so only a SetEvent after this point shortens the
					// retry wait.
					ReaderChannel.client = ClientService.ConnectClient(ReaderChannel.accessIpAddress, (int)ControlPort.Reader);
					if (ReaderChannel.client == null)
					{
						m_Event.WaitOne(1000);
						continue;
					}
					ReaderChannel.clientStream = ReaderChannel.client.GetStream();
					byte[] openReply = ReaderChannel.SimpleRequest(ReaderTag.Open, id);
					version = CheckVersion(ReaderChannel.accessIpAddress, openReply);
					// After a rejected reply, m_Connected is still false, so the next pass closes
					// and reconnects.
					if (version < 0)
					{
						continue;
					}
					// Byte 16 of the Open reply is taken as the UDP port.
					ushort UdpPort = openReply[16];

					RtpClient.add_user(ReaderChannel.accessIpAddress, server_inx, openReply, UdpPort);

					// Byte 18 flags a retranslator. The bytes from 19 on hold either the
					// retranslator config, which lists each server's address and config, or this
					// server's own config.
					if (openReply.Length > 19)
					{
						ReaderChannel.Retranslator = openReply[18] != 0;
						openReply = openReply.Skip(19).ToArray();
						if (ReaderChannel.Retranslator)
						{
							RetranslatorConfig = new RetranslatorConfig(openReply);
							ClientService.SetRetranslator(RetranslatorConfig.IPaddress, ReaderChannel.accessIpAddress);
							for (byte i = 0; i < RetranslatorConfig.ServerCount; i++)
							{
								int _ipAddressInt = RetranslatorConfig.IPaddress[i];
								ServerConfiguration.SetServerConfig(_ipAddressInt, RetranslatorConfig.ServerConfig[i]);
								AddServer(_ipAddressInt);
							}
						}
						else
						{
							ServerConfiguration.SetServerConfig(ReaderChannel.accessIpAddress, openReply);
						}
					}

					// Versions are copied into the units only after the configs above are stored,
					// and before SetConnected(true) restarts the renders.
					lock (m_MyServerUnits)
					{
						foreach (ServerUnit serverUnit in m_MyServerUnits.Values)
						{
							serverUnit.SetVersion();
						}
					}
					SetConnected(true);
					requestTime = DateTime.Now;
					request = true;
				}
				// The fill table is requested right after connecting and again once 10 seconds
				// have passed; a null reply counts as a lost connection.
				if (request)
				{
					result = ReaderChannel.SimpleRequest(ReaderTag.GetFillArchInfo, null);
					if (result == null)
					{
						SetConnected(false);
						continue;
					}
					requestTime = DateTime.Now;
					request = false;
					if (ReaderChannel.Retranslator)
					{
						using (MemoryStream ms = new MemoryStream(result))
						{
							BinaryReader reader = new BinaryReader(ms);
							// The reply is a run of per-server blocks read for indices 0, 1 and so
							// on; reading stops at the first index with no unit.
							for (byte i = 0; i < RetranslatorConfig.ServerCount; i++)
							{
								ServerUnit unit;
								lock (m_MyServerUnits)
								{
									if (!m_MyServerUnits.TryGetValue(i, out unit))
										break;
								}
								unit.StoreInfo(reader);
							}
						}
					}
					else
					{
						ServerUnit unit;
						lock (m_MyServerUnits)
						{
							// Without a retranslator, the single server is expected under index 0.
							m_MyServerUnits.TryGetValue(0, out unit);
						}
						if (unit != null)
							unit.StoreInfo(result);
					}
				}
				else if (DateTime.Now - requestTime > TimeSpan.FromSeconds(10))
					request = true;
				// Only a Disconnected notice from the server is acted on; other headers are
				// ignored.
				if (ReaderChannel.clientStream.DataAvailable)
				{
					ControlHeader header = ControlHeader.ClearHeader;
					if (ClientService.ReadHeader(ReaderChannel.clientStream, ref header) &&
						header.tag == (int)AsyncTag.Disconnected)
						SetConnected(false);
				}
				Thread.Sleep(100);
			}
			// Runs once the service flag is cleared: releases the RTP user, closes the socket,
			// marks every unit offline and leaves the registry.
			RtpClient.remove_user(ReaderChannel.accessIpAddress, server_inx);
			try
			{
				if (ReaderChannel.client.Connected)
					ReaderChannel.Close();
			}
			catch
			{
			}
			SetConnected(false);
			lock (m_LookForReaders)
			{
				if (m_LookForReaders.ContainsKey(ReaderChannel.accessIpAddress))
				{
					m_LookForReaders.Remove(ReaderChannel.accessIpAddress);
				}
			}
		}

		public void Dispose()
		{
			ReaderChannel.Dispose();
		}
	}

	/// <summary>
	/// Per-server state: the last raw fill buffer, its parsed FillArchInfo, and the renders to
	/// restart when the server comes back.
	/// </summary>
	public class ServerUnit
	{
		/// <summary>
		/// OnChangeFilling is raised with the server address and the new buffer, which is null
		/// after a disconnect.
		/// </summary>
		public delegate void OnChangeFillingDelegate(int ipAddressInt, byte[] Filling);
		//========================================================
		public static OnChangeFillingDelegate OnChangeFilling = null;

		internal int serverIpAddress;

		internal byte[] Filling;

		private List<IArchiveControl> m_Renders = new List<IArchiveControl>();
		private FillArchInfo m_FillArchInfo = new FillArchInfo();

		internal ServerUnit(int serverIpAddress)
		{
			this.serverIpAddress = serverIpAddress;
		}

		/// <summary>
		/// Duplicates are ignored, so each render is restarted once per reconnect.
		/// </summary>
		internal void AddRender(IArchiveControl Render)
		{
			lock (m_Renders)
			{
				if (!m_Renders.Contains(Render))
					m_Renders.Add(Render);
			}
		}

		internal void RemoveRender(IArchiveControl Render)
		{
			lock (m_Renders)
			{
				if (m_Renders.Contains(Render))
					m_Renders.Remove(Render);
			}
		}

		/// <summary>
		/// The flag is ANDed with the Connected value in ReaderChannel's static ServerConfig for
		/// this address. On connect, each render gets RestartPlay, and exceptions are swallowed so
		/// one render cannot stop the rest; on disconnect, StoreInfo(null) clears the fill table.
		/// </summary>
		internal void SetConnected(bool Connected)
		{
			Connected &= ReaderChannel.ServerConfig[serverIpAddress].Connected;
			ServerConfiguration.SetConnected(serverIpAddress, Connected);
			if (Connected)
			{
				lock (m_Renders)
				{
					foreach (IArchiveControl render in m_Renders)
					{
						try
						{
							render.RestartPlay(serverIpAddress);
						}
						catch
						{
						}
					}
				}
			}
			else
			{
				byte[] NewFilling = null;
				StoreInfo(NewFilling);
			}
		}

		/// <summary>
		/// The version chooses the date-key conversion that IsFilled uses.
		/// </summary>
		internal void SetVersion()
		{
			lock (m_FillArchInfo)
			{
				m_FillArchInfo.Version = ReaderChannel.ServerConfig[serverIpAddress].Version;
			}
		}

		/// <summary>
		/// Null equals only null; otherwise the contents are compared byte by byte.
		/// </summary>
		internal static bool TheSame(byte[] buf, byte[] newbuf)
		{
			if (buf == null) return newbuf == null;
			if (newbuf == null) return false;
			return buf.SequenceEqual(newbuf);
		}

		/// <summary>
		/// Acts only on a changed buffer. OnChangeFilling runs before the parsed table is replaced,
		/// so a handler that calls IsFilled or GetFilled at that moment still sees the previous
		/// data.
		/// </summary>
		internal void StoreInfo(byte[] buf)
		{
			if (!TheSame(Filling, buf))
			{
				Filling = buf;
				if (OnChangeFilling != null)
				{
					OnChangeFilling(serverIpAddress, Filling);
				}

				lock (m_FillArchInfo)
				{
					m_FillArchInfo.StoreInfo(Filling);
				}
			}
		}

		/// <summary>
		/// Reads one server block: a Boolean connected flag, then, when connected, the free-access
		/// mask and an Int32-prefixed fill buffer. Zero length or a disconnected server stores
		/// null. A read error is swallowed, leaving the reader wherever it stopped.
		/// </summary>
		internal void StoreInfo(BinaryReader reader)
		{
			try
			{
				bool Connected = reader.ReadBoolean();
				ServerConfiguration.SetConnected(serverIpAddress, Connected);
				byte[] filling = null;
				if (Connected)
				{
					ServerConfiguration.SetFreeAccessMask(serverIpAddress, reader);
					int length = reader.ReadInt32();
					if (length > 0)
					{
						filling = reader.ReadBytes(length);
					}
				}
				StoreInfo(filling);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Each query locks m_FillArchInfo, so it cannot interleave with StoreInfo or SetVersion.
		/// </summary>
		internal bool IsFilled(int Channel, DateTime dt)
		{
			lock (m_FillArchInfo)
			{
				return m_FillArchInfo.IsFilled(Channel, dt);
			}
		}

		internal Structs.FillInterval[] GetFilled(byte[] Channels)
		{
			lock (m_FillArchInfo)
			{
				return m_FillArchInfo.GetFilled(Channels);
			}
		}

		internal int FirstDateKey()
		{
			lock (m_FillArchInfo)
			{
				return m_FillArchInfo.FirstDateKey();
			}
		}

		internal int LastDateKey()
		{
			lock (m_FillArchInfo)
			{
				return m_FillArchInfo.LastDateKey();
			}
		}
	}
}
