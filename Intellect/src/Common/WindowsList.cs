/*
 * Keeps, per IP string, a list of stored windows keyed by camera index and window type, and
 * persists the whole map as JSON under the roaming application data folder. Add inserts or
 * overwrites in place, Remove drops single entries or whole IPs, and GetItems hands out a copy.
 * Public methods lock on the map instance, and Load swaps in a newly parsed map rather than
 * merging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESProm.Addons.NDebug.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Intellect.Common
{
	public class WindowsList
	{
		private static readonly string AppRoamingDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		public static readonly string FileDir = Path.Combine(AppRoamingDir, "Vendor", "Video", DriverConst.DriverShortName);
		public static readonly string FileName = "DominationWindows.json";
		public static readonly string FilePath = Path.Combine(FileDir, FileName);

		/// <summary>
		/// Keyed by IP; when filled through Add, each list holds at most one window per camera
		/// index and type pair.
		/// </summary>
		private Dictionary<string, List<StoredWindow>> _windowsMap = new Dictionary<string, List<StoredWindow>>();
		
		public bool Contains(string ip, int cameraInput, StoredWindowType type)
		{
			lock (_windowsMap)
				return GetStoredWindow(ip, cameraInput, type) != null;
		}

		/// <summary>
		/// Caller must hold the lock. Returns null for an unknown IP or for a null list, which a
		/// loaded file may hold.
		/// </summary>
		private StoredWindow GetStoredWindow(string ip, int cameraInput, StoredWindowType type)
		{
			List<StoredWindow> list = null;
			if (!_windowsMap.TryGetValue(ip, out list))
			{
				return null;
			}
			if (list == null)
			{
				return null;
			}
			
			return list.FirstOrDefault(x => x.CameraIndex == cameraInput && x.Type == type);
		}

		/// <summary>
		/// Returns false only on a caught exception. cameraInput drives the lookup only; if it
		/// differs from window.CameraIndex, the lookup misses and the window is appended.
		/// </summary>
		public bool Add(string ip, int cameraInput, StoredWindow window)
		{
			var result = false;
			try
			{
				lock (_windowsMap)
				{
					List<StoredWindow> list = null;
					if (_windowsMap.TryGetValue(ip, out list) && list != null)
					{
						var w = GetStoredWindow(ip, cameraInput, window.Type);
						if (w != null)
						{
							w.Update(window);
						}
						else
						{
							list.Add(window);
						}
					}
					else
					{
						// An IP present with a null list makes this Add throw on the duplicate
						// key, so the method returns false.
						_windowsMap.Add(ip, new List<StoredWindow>() { window });
					}
					result = true;
				}
			}
			catch (Exception e)
			{
				Utils.SendDebugMessage(e.Message + e.StackTrace + e.InnerException, NDebugColor.Red);
			}
			return result;
		}

		public bool Remove(string ip, int cameraInput, StoredWindowType type)
		{
			try
			{
				lock (_windowsMap)
				{
					List<StoredWindow> list = null;
					if (_windowsMap.TryGetValue(ip, out list))
					{
						var w = list.FirstOrDefault(x => x.CameraIndex == cameraInput && x.Type == type);
						if (w == null)
						{
							return false;
						}
						var result = list.Remove(w);
						// Drops the emptied IP so the map and the saved file keep no empty lists.
						if (list.Count == 0)
						{
							_windowsMap.Remove(ip);
						}
						return result;
					}
				}
			}
			catch (Exception e)
			{
				Utils.SendDebugMessage(e.Message + e.StackTrace + e.InnerException, NDebugColor.Red);
			}
			return false;
		}
		
		public bool Remove(string ip)
		{
			lock (_windowsMap)
			{
				if (_windowsMap.ContainsKey(ip))
				{
					return _windowsMap.Remove(ip);
				}
			}
			return false;
		}

		public void RemoveAll()
		{
			lock (_windowsMap)
			{
				_windowsMap?.Clear();
			}
		}
		
		/// <summary>
		/// Returns a copy of the list so callers can enumerate after the lock is released; the
		/// windows inside are the same instances.
		/// </summary>
		public IEnumerable<StoredWindow> GetItems(string ip)
		{
			lock (_windowsMap)
			{
				List<StoredWindow> list = null;
				return !_windowsMap.TryGetValue(ip, out list)
					? (IEnumerable<StoredWindow>) Enumerable.Empty<StoredWindow>()
					: new List<StoredWindow>(list);
			}
		}

		public bool Save()
		{
			try
			{
				if (!Directory.Exists(FileDir))
				{
					Directory.CreateDirectory(FileDir);
				}

				// StreamWriter overwrites any existing file at this path.
				using (StreamWriter sw = new StreamWriter(FilePath))
				{
					var js = new JsonSerializer();
					// The map is serialized while holding its lock.
					var windowsMap = _windowsMap;
					lock (windowsMap)
					{
						js.Serialize(sw, new WindowsData()
						{
							WindowsMap = windowsMap
						});
					}
				}

				return true;
			}
			catch (Exception e)
			{
				Utils.SendDebugMessage(e.Message + e.StackTrace + e.InnerException, NDebugColor.Red);
			}
			return false;
		}

		/// <summary>
		/// Returns false, leaving the current map in place, when the file is missing, holds no map,
		/// or fails to parse.
		/// </summary>
		public bool Load()
		{
			try
			{
				if (File.Exists(FilePath))
				{
					var jsonRepository = JObject.Parse(File.ReadAllText(FilePath));
					var windowsData = jsonRepository.ToObject<WindowsData>();
					if (windowsData == null || windowsData.WindowsMap == null)
					{
						return false;
					}

					lock (_windowsMap)
					{
						_windowsMap = windowsData.WindowsMap;
					}
					return true;
				}
			}
			catch (Exception e)
			{
				Utils.SendDebugMessage(e.Message + e.StackTrace + e.InnerException, NDebugColor.Red);
			}
			return false;
		}

		/// <summary>
		/// Nulls the field, then clears the old map under its lock; a repeat call returns early.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (_windowsMap == null)
				{
					return;
				}

				var windowsMap = _windowsMap;
				lock (windowsMap)
				{
					_windowsMap = null;
					windowsMap.Clear();
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
