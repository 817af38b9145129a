using System.Windows.Controls;
using System.Windows.Media;

namespace GalvoRia.Archive.GUI.TimeLine
{
	/// <summary>
	/// Contract for a timeline control laid out on a minute scale.
	/// </summary>
	public interface IGalvoRiaTimeLine
	{
		ItemCollection Items { get; }

		/// <summary>
		/// Horizontal scale of the timeline, in pixels per minute.
		/// </summary>
		double PixelOfOneMinute { get; set; }

		Brush LineAndTextStroke { get; set; }

        /// <summary>
        /// Gets the scope of time line [minutes]
        /// </summary>
        int Scope { get; }
	}
}
