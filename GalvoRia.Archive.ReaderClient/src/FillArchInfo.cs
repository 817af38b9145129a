/*
 * Keeps per-server configuration and connection state, parses one server's per-day archive fill
 * table, and merges span lists from two sources into one timeline. ServerConfiguration holds a
 * static map from integer IP address to config; the reader loop in LookForReader calls its Set
 * methods, and they raise OnChangeConnected inside the lock. FillArchInfo turns the raw fill
 * buffer into a sorted map from date key to a 256-bit channel mask, and answers which channels or
 * days are filled. SummarySpan, SummaryDaySpan and SummaryEventLog each walk two time-ordered
 * inputs in step, like a merge, and join spans that overlap or lie close together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GalvoRia.Realtime.BaseTypes.Enums;

namespace GalvoRia.Archive.ReaderClient
{
	using Interfaces;
	using Structs;

	using Enums;

	/// <summary>
	/// Instances carry no state of their own: the indexer reads the static map, so every instance
	/// sees the same configs.
	/// </summary>
	public class ServerConfiguration
	{
		internal ServerConfiguration()
		{
		}

		public delegate void OnChangeConnectedDelegate(int ipAddressInt, ReaderBase.Structs.ServerConfig Config);

		//========================================================================================
		public static OnChangeConnectedDelegate OnChangeConnected = null;

		private static Dictionary<int, ReaderBase.Structs.ServerConfig> m_ServerConfig = new Dictionary<int, ReaderBase.Structs.ServerConfig>();

		/// <summary>
		/// Returns the stored config, or a fresh default config for an address never recorded; a
		/// missing address is not added here.
		/// </summary>
		public ReaderBase.Structs.ServerConfig this[int ipAddressInt] 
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
				return ReaderBase.Structs.ServerConfig.DefaultServerConfig();
			}
		}

		/// <summary>
		/// Callers must already hold the lock on m_ServerConfig. It makes sure the key exists, so
		/// the index reads that follow cannot throw.
		/// </summary>
		private static void CheckServerConfig(int ipAddressInt)
		{
			if (!m_ServerConfig.ContainsKey(ipAddressInt)) 
			{
				m_ServerConfig.Add(ipAddressInt, ReaderBase.Structs.ServerConfig.DefaultServerConfig());
			}
		}

		/// <summary>
		/// Acts only when the flag changes. Going offline replaces the whole entry with the default
		/// config, which drops the version and access masks. Going online keeps the stored config
		/// and only sets Connected.
		/// </summary>
		internal static void SetConnected(int ipAddressInt, bool Connected)
		{
			lock (m_ServerConfig)
			{
				CheckServerConfig(ipAddressInt);
				if (m_ServerConfig[ipAddressInt].Connected != Connected)
				{
					ReaderBase.Structs.ServerConfig Config;
					if (!Connected)
					{
						Config = ReaderBase.Structs.ServerConfig.DefaultServerConfig();
					}
					else
					{
						Config = m_ServerConfig[ipAddressInt];
						Config.Connected = true;
					}
					m_ServerConfig[ipAddressInt] = Config;
					if (OnChangeConnected != null)
					{
						OnChangeConnected(ipAddressInt, Config);
					}
				}
			}
		}

		/// <summary>
		/// Marks the server connected and records its protocol version; unlike SetConnected, it
		/// raises the event even when nothing changed.
		/// </summary>
		internal static void SetVersion(int ipAddressInt, byte Version)
		{
			lock (m_ServerConfig)
			{
				CheckServerConfig(ipAddressInt);
				ReaderBase.Structs.ServerConfig Config = m_ServerConfig[ipAddressInt];
				Config.Connected = true;
				Config.Version = Version;
				m_ServerConfig[ipAddressInt] = Config;
				if (OnChangeConnected != null)
				{
					OnChangeConnected(ipAddressInt, Config);
				}
			}
		}

		/// <summary>
		/// Replaces the entry wholesale and always raises the event.
		/// </summary>
		internal static void SetServerConfig(int ipAddressInt, ReaderBase.Structs.ServerConfig Config)
		{
			lock (m_ServerConfig)
			{
				CheckServerConfig(ipAddressInt);
				m_ServerConfig[ipAddressInt] = Config;
				if (OnChangeConnected != null)
				{
					OnChangeConnected(ipAddressInt, Config);
				}
			}
		}

		/// <summary>
		/// Reads the mask from the reader in every case, so the reader ends up past it even when
		/// the mask is unchanged; the event fires only when some word differs.
		/// </summary>
		internal static void SetFreeAccessMask(int ipAddressInt, BinaryReader reader)
		{
			lock (m_ServerConfig)
			{
				CheckServerConfig(ipAddressInt);
				ReaderBase.Structs.ServerConfig Config = m_ServerConfig[ipAddressInt];
				long[] freeAccess = new long[4];
				// Version 12 and later send four Int64 words and older servers send one, leaving
				// words 1 to 3 zero: version 11 reads 8 bytes, version 12 reads 32.
				int length = Config.Version >= 12 ? 4 : 1;
				for (int i = 0; i < length; i++) freeAccess[i] = reader.ReadInt64();
				if (!Config.FreeAccessMask.SequenceEqual(freeAccess))
				{
					Config.FreeAccessMask = freeAccess;
					m_ServerConfig[ipAddressInt] = Config;
					if (OnChangeConnected != null)
					{
						OnChangeConnected(ipAddressInt, Config);
					}
				}
			}
		}

		/// <summary>
		/// Builds the config from its raw byte form and stores it through the overload above.
		/// </summary>
		internal static void SetServerConfig(int ipAddressInt, byte[] buf)
		{
			ReaderBase.Structs.ServerConfig Config = new ReaderBase.Structs.ServerConfig(buf);
			SetServerConfig(ipAddressInt, Config);
		}
	}

	/// <summary>
	/// Reads start/stop pairs from a byte buffer. A leading Int32 gives the size of a block to
	/// skip; after it, Int32 tags are scanned for BeginSpan and EndSpan, and each of those is
	/// followed by an 8-byte OLE Automation date.
	/// </summary>
	public class OriginalSpan : IDisposable
	{
		private byte[] part;
		/// <summary>
		/// True once the read position reaches the end, and at once for a null buffer, since len
		/// stays 0.
		/// </summary>
		public bool over
		{
			get
			{
				return pos >= len;
			}
		}

		private int len = 0;
		private int pos = 0;
		public OriginalSpan(byte[] buf)
		{
			part = buf;
			if (part == null) return;
			len = part.Length;
			int tagDocument = BitConverter.ToInt32(part, 0);
			// Skips the 4-byte length and the block it measures; for example, a leading value of
			// 20 starts scanning at offset 24.
			pos = tagDocument + 4;
		}

		private bool ShiftPos(int offset)
		{
			pos += offset;
			return pos < len;
		}
		/// <summary>
		/// Each call moves past one span: tags are skipped up to BeginSpan, whose double is the
		/// start, then up to EndSpan for the stop. It returns false if the buffer ends before a
		/// full pair, if stop precedes start, or if a read fails. A failure moves the position to
		/// the end, so later calls return false at once.
		/// </summary>
		public bool GetSpan(out DateTime start, out DateTime stop)
		{
			start = DateTime.MinValue;
			stop = DateTime.MinValue;
			if (pos >= len) return false;
			int tag = 0;
			try
			{
				while (pos < len)
				{
					tag = BitConverter.ToInt32(part, pos);
					if (!ShiftPos(4)) return false;
					if (tag == (int)SpanType.BeginSpan)
					{
						break;
					}
				}
				start = DateTime.FromOADate(BitConverter.ToDouble(part, pos));
				if (!ShiftPos(8)) return false;
				while (pos < len)
				{
					tag = BitConverter.ToInt32(part, pos);
					if (!ShiftPos(4)) return false;
					if (tag == (int)SpanType.EndSpan)
					{
						break;
					}
				}
				stop = DateTime.FromOADate(BitConverter.ToDouble(part, pos));
				pos += 8;
				return start <= stop;
			}
			catch
			{
				pos = len;
				stop = DateTime.MinValue;
				return false;
			}
		}

		public void Dispose()
		{
			part = null;
		}
	}

	/// <summary>
	/// Hands out the intervals of a FillInterval array one per GetSpan call, in array order.
	/// </summary>
	public class OriginalDaySpan : IDisposable
	{
		private FillInterval[] part;
		public bool over
		{
			get
			{
				return pos >= len;
			}
		}

		private int len = 0;
		private int pos = 0;
		public OriginalDaySpan(FillInterval[] buf)
		{
			part = buf;
			if (part == null) return;
			len = part.Length;
		}

		/// <summary>
		/// When the array is used up, it returns false with both outputs left at DateTime.MinValue;
		/// JoinDaySpan relies on that value to spot a finished input.
		/// </summary>
		public bool GetSpan(out DateTime start, out DateTime stop)
		{
			start = DateTime.MinValue;
			stop = DateTime.MinValue;
			if (pos >= len) return false;
			start = part[pos].Start;
			stop = part[pos].Final;
			pos++;
			return true;
		}

		public void Dispose()
		{
			part = null;
		}
	}

	/// <summary>
	/// Merges two timelines stored as alternating start/stop records at even and odd indices, and
	/// writes VideoStart/VideoFinal pairs into result. Gaps of up to 1000 time units between spans
	/// are bridged. result and stop are reused by every call, so one instance should not run two
	/// merges at once.
	/// </summary>
	public class SummarySpan
	{
		/// <summary>
		/// End time of the last span written; spans ending at or before it are already covered.
		/// </summary>
		private int stop;

		private List<BaseTypes.Structs.TimelineRecord> result = new List<BaseTypes.Structs.TimelineRecord>();

		public SummarySpan()
		{
		}
		/// <summary>
		/// Appends a new pair when start lies more than 1000 past the current stop; otherwise it
		/// moves the last record, the VideoFinal of the current pair, out to stop1. For example,
		/// with stop 5000, a span 5500–7000 extends the pair to 7000, while 6500–7000 opens a new
		/// pair.
		/// </summary>
		private void SetSpan(int start, int stop1)
		{
			if (stop1 <= stop) return;

			BaseTypes.Structs.TimelineRecord tr = new BaseTypes.Structs.TimelineRecord();
			if (stop + 1000 < start)
			{
				tr.State = (byte)EventTag.VideoStart;
				tr.Time = start;
				result.Add(tr);
				tr.State = (byte)EventTag.VideoFinal;
				tr.Time = stop1;
				result.Add(tr);
			}
			else
			{
				int i = result.Count - 1;
				tr = result[i];
				tr.Time = stop1;
				result[i] = tr;
			}
			stop = stop1;
		}

		/// <summary>
		/// Returns the other input unchanged when one is null or empty. Otherwise it steps through
		/// both by pairs. A span wholly before the other side's current span is written as is;
		/// overlapping spans are chained until the run closes, and their union is written. Leftover
		/// pairs are appended at the end. A final unpaired record is not read, because the loops
		/// stop at Length - 1.
		/// </summary>
		public BaseTypes.Structs.TimelineRecord[] JoinSpanFile(BaseTypes.Structs.TimelineRecord[] part1, BaseTypes.Structs.TimelineRecord[] part2)
		{
			if (part1 == null || part1.Length == 0) return part2;

			if (part2 == null || part2.Length == 0) return part1;

			result.Clear();

			int inx1 = 0;
			int inx2 = 0;
			int last1 = part1.Length - 1;
			int last2 = part2.Length - 1;

			stop = int.MinValue;

			int start1, start2, stop1, stop2;

			while (inx1 < last1 && inx2 < last2)
			{
				start1 = part1[inx1].Time;
				stop1 = part1[inx1 + 1].Time;
				start2 = part2[inx2].Time;
				stop2 = part2[inx2 + 1].Time;
				if (stop1 < start2)
				{
					SetSpan(start1, stop1);
					inx1++;
					inx1++;
				}
				else if (stop2 < start1)
				{
					SetSpan(start2, stop2);
					inx2++;
					inx2++;
				}
				else
				{
					int start = start1;
					if (start > start2) start = start2;
					int maxstop = stop1;
					if (maxstop < stop2) maxstop = stop2;
					// Keeps chaining while both current spans start before maxstop, each time
					// advancing the side that ends first. For example, part1 spans 0–10 and 15–30
					// with a part2 span of 5–20 give one run, 0–30.
					while (maxstop > start1 && maxstop > start2 && stop1 != stop2)
					{
						if (stop1 < stop2)
						{
							maxstop = stop2;
							inx1++;
							inx1++;
							if (inx1 >= last1)
							{
								break;
							}
							start1 = part1[inx1].Time;
							stop1 = part1[inx1 + 1].Time;
						}
						else
						{
							maxstop = stop1;
							inx2++;
							inx2++;
							if (inx2 >= last2)
							{
								break;
							}
							start2 = part2[inx2].Time;
							stop2 = part2[inx2 + 1].Time;
						}
					}
					SetSpan(start, maxstop);
					// Advances each side whose current span ended exactly at the written stop. A
					// side left in place is tried again, and SetSpan ignores it if it ends at or
					// before stop.
					if (stop1 == stop)
					{
						inx1++;
						inx1++;
					}
					if (stop2 == stop)
					{
						inx2++;
						inx2++;
					}
				}
			}

			while (inx1 < last1)
			{
				start1 = part1[inx1].Time;
				stop1 = part1[inx1 + 1].Time;
				SetSpan(start1, stop1);
				inx1++;
				inx1++;
			}

			while (inx2 < last2)
			{
				start2 = part2[inx2].Time;
				stop2 = part2[inx2 + 1].Time;
				SetSpan(start2, stop2);
				inx2++;
				inx2++;
			}

			return result.ToArray();
		}
	}

	/// <summary>
	/// Does the same merge as SummarySpan for FillInterval day runs read through OriginalDaySpan,
	/// bridging gaps of at most one day. result is sized to the combined length and trimmed to inx
	/// + 1 at the end.
	/// </summary>
	public class SummaryDaySpan
	{
		private DateTime stop;
		private int inx;
		private FillInterval[] result;
		public SummaryDaySpan()
		{
		}

		/// <summary>
		/// True when dt2 is more than one day after dt1. For example, 1 March against 2 March is
		/// false, so the runs join; against 3 March it is true.
		/// </summary>
		private bool Earlier(DateTime dt1, DateTime dt2)
		{
			return dt1.AddDays(1) < dt2;
		}

		/// <summary>
		/// Skips runs already covered. A run starting more than a day after the current stop opens
		/// the next slot; any other run only moves that slot's Final. With stop at
		/// DateTime.MinValue, the first run opens slot 0 for any start more than a day after
		/// DateTime.MinValue.
		/// </summary>
		private void SetSpan(DateTime start, DateTime stop1)
		{
			if (stop1 <= stop) return;

			if (Earlier(stop, start))
			{
				result[++inx].Start = start;
			}
			stop = stop1;
			result[inx].Final = stop;
		}

		/// <summary>
		/// Returns the other input when one is null, empty or yields no first interval. The current
		/// intervals are held in start1/stop1 and start2/stop2, and the loop runs until either stop
		/// becomes DateTime.MinValue; the side still open is then drained.
		/// </summary>
		public FillInterval[] JoinDaySpan(FillInterval[] part1, FillInterval[] part2)
		{
			result = null;

			OriginalDaySpan ofs1 = new OriginalDaySpan(part1);

			if (ofs1.over) return part2;

			OriginalDaySpan ofs2 = new OriginalDaySpan(part2);
			if (ofs2.over) return part1;

			DateTime start1;
			DateTime stop1;

			if (!ofs1.GetSpan(out start1, out stop1)) return part2;

			DateTime start2;
			DateTime stop2;

			if (!ofs2.GetSpan(out start2, out stop2)) return part1;

			inx = -1;
			stop = DateTime.MinValue;

			result = new FillInterval[part1.Length + part2.Length];
			do
			{
				// Writes, one after another, the part1 runs that end more than a day before
				// part2's current start.
				if (Earlier(stop1, start2))
				{
					do
					{
						SetSpan(start1, stop1);
						if (!(ofs1.GetSpan(out start1, out stop1) && Earlier(stop1, start2))) break;
					}
					while (true);
				}
				else if (Earlier(stop2, start1))
				{
					do
					{
						SetSpan(start2, stop2);
						if (!(ofs2.GetSpan(out start2, out stop2) && Earlier(stop2, start1))) break;
					}
					while (true);
				}
				else
				{
					DateTime start = start1;
					if (start > start2) start = start2;
					DateTime maxstop = stop1;
					if (maxstop < stop2) maxstop = stop2;
					// For example, part1 1–1 March and part2 2–3 March are not a day apart:
					// maxstop becomes 3 March, part1 runs out, and one run from 1 to 3 March is
					// written; part2 is then advanced and runs out too.
					while (maxstop > start1 && maxstop > start2 && stop1 != stop2)
					{
						if (stop1 < stop2)
						{
							maxstop = stop2;
							if (!ofs1.GetSpan(out start1, out stop1))
							{
								break;
							}
						}
						else
						{
							maxstop = stop1;
							if (!ofs2.GetSpan(out start2, out stop2))
							{
								break;
							}
						}
					}
					SetSpan(start, maxstop);
					// Advances each side that ended at the written stop; a side that is used up
					// sets its stop to DateTime.MinValue, which ends the outer loop.
					if (stop1 == stop) ofs1.GetSpan(out start1, out stop1);
					if (stop2 == stop) ofs2.GetSpan(out start2, out stop2);
				}
			}
			while (stop1 != DateTime.MinValue && stop2 != DateTime.MinValue);
			// Writes the pending interval of the side still open, then the rest of that side.
			if (stop1 != DateTime.MinValue)
			{
				SetSpan(start1, stop1);
				while (ofs1.GetSpan(out start1, out stop1))
				{
					SetSpan(start1, stop1);
				}
			}
			if (stop2 != DateTime.MinValue)
			{
				SetSpan(start2, stop2);
				while (ofs2.GetSpan(out start2, out stop2))
				{
					SetSpan(start2, stop2);
				}
			}
			ofs1.Dispose();
			ofs2.Dispose();
			result = result.Take(inx + 1).ToArray();
			return result;
		}
	}

	/// <summary>
	/// Merges two time-sorted event lists into one, treating events less than delta apart as the
	/// same event.
	/// </summary>
	public class SummaryEventLog
	{
		const int delta = 1000;

		public SummaryEventLog()
		{
		}
		/// <summary>
		/// Returns the other input when one is null or empty. For a matched pair, part1's record is
		/// kept unless its State is 3, in which case part2's is used, and both sides advance. For
		/// example, times 5000 and 5600 match, while 5000 and 6000 do not, so the earlier one is
		/// copied first. The result is shrunk to the count written.
		/// </summary>
		public BaseTypes.Structs.TimelineRecord[] JoinEventLog(BaseTypes.Structs.TimelineRecord[] part1, BaseTypes.Structs.TimelineRecord[] part2)
		{
			if (part1 == null || part1.Length == 0) return part2;

			if (part2 == null || part2.Length == 0) return part1;

			int inx = 0;
			int inx1 = 0;
			int inx2 = 0;
			int last1 = part1.Length;
			int last2 = part2.Length;

			BaseTypes.Structs.TimelineRecord[] result = new BaseTypes.Structs.TimelineRecord[last1 + last2];

			while (inx1 < last1 && inx2 < last2)
			{
				int eventTime1 = part1[inx1].Time;
				int eventTime2 = part2[inx2].Time;
				int delt = Math.Abs(eventTime1 - eventTime2);
				if (delt < delta)
				{
					if (part1[inx1].State == 3)
						result[inx] = part2[inx2];
					else
						result[inx] = part1[inx1];
					inx1++;
					inx2++;
				}
				else if (eventTime1 < eventTime2)
				{
					result[inx] = part1[inx1];
					inx1++;
				}
				else
				{
					result[inx] = part2[inx2];
					inx2++;
				}
				inx++;
			}

			while (inx1 < last1)
			{
				result[inx] = part1[inx1];
				inx1++;
				inx++;
			}

			while (inx2 < last2)
			{
				result[inx] = part2[inx2];
				inx2++;
				inx++;
			}
			if (inx < last1 + last2)
			{
				Array.Resize(ref result, inx);
			}
			return result;
		}
	}

	/// <summary>
	/// Holds one server's fill table: a sorted map from date key to four 64-bit masks, where bit c
	/// % 64 of word c / 64 marks channel c. Every member locks m_FillInfo. Version feeds the
	/// date-key conversion in IsFilled.
	/// </summary>
	internal class FillArchInfo : IDisposable
	{
		internal byte Version;

		private SortedDictionary<int, long[]> m_FillInfo = new SortedDictionary<int, long[]>();

		/// <summary>
		/// Clears the table first, so a null or short buffer leaves it empty. The layout is an
		/// Int32 record count, then for each record an Int32 date key followed by either one Int64
		/// mask or four.
		/// </summary>
		internal void StoreInfo(byte[] buf)
		{
			lock (m_FillInfo)
			{
				m_FillInfo.Clear();
				if (buf == null || buf.Length < 4) return;

				using (MemoryStream ms = new MemoryStream(buf))
				{
					BinaryReader reader = new BinaryReader(ms);
					// Reading past the end throws into the empty catch below, so a truncated
					// buffer keeps the records read so far.
					try
					{
						int fillCount = reader.ReadInt32();
						if (fillCount > 0)
						{
							int len = buf.Length - 4;
							// The format is chosen by average record size. Two records in a
							// 76-byte buffer give 72 / 2 = 36, the four-word format; in a 28-byte
							// buffer, 24 / 2 = 12, the one-word format.
							bool newVersion = len / fillCount == 36;
							while (fillCount > 0)
							{
								int fillKey = reader.ReadInt32();
								long[] freeAccess = new long[4];
								freeAccess[0] = reader.ReadInt64();
								bool access = freeAccess[0] != 0;
								if (newVersion)
								{
									for (int i = 1; i < 4; i++)
									{
										freeAccess[i] = reader.ReadInt64();
										if (freeAccess[i] != 0)
											access = true;
									}
								}
								// Days with no bit set are not stored; a repeated key keeps its
								// first masks, because Add throws and the exception is swallowed.
								if (access)
								{
									try
									{
										m_FillInfo.Add(fillKey, freeAccess);
									}
									catch
									{
									}
								}
								fillCount--;
							}
						}
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Returns the smallest date key, since SortedDictionary orders keys ascending, or
		/// int.MinValue when the table is empty.
		/// </summary>
		public int FirstDateKey()
		{
			int dateKey;
			lock (m_FillInfo)
			{
				dateKey = int.MinValue;
				if (m_FillInfo.Count > 0)
					dateKey = m_FillInfo.Keys.First();
			}
			return dateKey;
		}

		/// <summary>
		/// Returns the largest date key, or int.MinValue when the table is empty.
		/// </summary>
		public int LastDateKey()
		{
			int dateKey;
			lock (m_FillInfo)
			{
				dateKey = int.MinValue;
				if (m_FillInfo.Count > 0)
					dateKey = m_FillInfo.Keys.Last();
			}
			return dateKey;
		}

		/// <summary>
		/// Converts dt to a date key using Version and tests the channel's bit; for example,
		/// channel 70 reads word 1 and tests bit 6. A day missing from the table counts as
		/// unfilled.
		/// </summary>
		public bool IsFilled(int nChannel, DateTime dt)
		{
			int dateKey = ReaderBase.ReaderBase.DateTimeToDateKey(Version, dt);
			long wAccess = 1L << (nChannel % 64);
			long access = 0;
			lock (m_FillInfo)
			{
				if (m_FillInfo.ContainsKey(dateKey))
					access = m_FillInfo[dateKey][nChannel / 64];
			}
			return (access & wAccess) != 0;
		}

		/// <summary>
		/// Walks the days in key order and collects those where any requested channel bit is set,
		/// joining consecutive days into runs whose Final is the last day. Returns null when the
		/// table is empty or no day matches.
		/// </summary>
		public FillInterval[] GetFilled(byte[] Channels)
		{
			// minArrayNo and maxArrayNo bound the mask words worth testing; they start inverted,
			// so an empty channel list scans no words and nothing matches.
			int minArrayNo = 4;
			int maxArrayNo = -1;
			long[] wAccess = new long[4];
			foreach (int channel in Channels)
			{
				int ch = ((int)channel);
				int inx = ch / 64;
				wAccess[inx] |= (1L << (ch % 64));
				if (minArrayNo > inx) minArrayNo = inx;
				if (maxArrayNo < inx) maxArrayNo = inx;
			}
			FillInterval[] result = null;
			int last;
			lock (m_FillInfo)
			{
				if (m_FillInfo.Count == 0) return null;
				// One slot per stored day is an upper bound on the number of runs.
				result = new FillInterval[m_FillInfo.Count];
				last = -1;
				DateTime lastStart = DateTime.MaxValue;
				foreach (int fillKey in m_FillInfo.Keys)
				{
					bool wr = false;
					for (int ch = minArrayNo; ch <= maxArrayNo; ch++)
					{
						if ((m_FillInfo[fillKey][ch] & wAccess[ch]) != 0)
						{
							wr = true;
							break;
						}
					}
					if (wr)
					{
						DateTime keyDay = ReaderBase.ReaderBase.DateKeyToDateTime(fillKey);
						// A day equal to lastStart, the day after the previous match, extends the
						// current run; otherwise a new run starts. For example, matches on 1, 2
						// and 4 March give runs 1–2 March and 4–4 March.
						if (keyDay != lastStart)
							result[++last].Start = keyDay;
						result[last].Final = keyDay;
						lastStart = keyDay.AddDays(1);
					}
				}
			}
			if (last < 0) return null;
			return result.Take(last + 1).ToArray();
		}

		/// <summary>
		/// After this, the other members cannot be used, because they lock the field set to null
		/// here.
		/// </summary>
		public void Dispose()
		{
			m_FillInfo.Clear();
			m_FillInfo = null;
		}
	}
}
