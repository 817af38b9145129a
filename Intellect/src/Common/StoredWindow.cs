/*
 * Holds one camera window's position, size and timestamp, identified by camera index and window
 * type.
 */
using System;

namespace Intellect.Common
{
	public class StoredWindow
	{
		public int CameraIndex { get; set; }

		public StoredWindowType Type { get; set; }

		public int Top { get; set; }

		public int Left { get; set; }

		public int Width { get; set; }

		public int Height { get; set; }

		public DateTime Time { get; set; }

		/// <summary>
		/// Copies every field so an entry already in a list takes new values in place.
		/// </summary>
		public void Update(StoredWindow window)
		{
			CameraIndex = window.CameraIndex;
			Type = window.Type;
			Top = window.Top;
			Left = window.Left;
			Width = window.Width;
			Height = window.Height;
			Time = window.Time;
		}
	}
}
