/*
 * A user control that wraps an inner rectangle named rect, passing fill, stroke and opacity
 * through to it, and raising OnMarginChange whenever MarginEx sets the control's margin.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalvoRia.Archive.GUI.TimeLine
{
	/// <summary>
	/// RectangleEx.xaml 的交互逻辑
	/// </summary>
	public partial class RectangleEx : UserControl
	{
		public RectangleEx()
		{
			InitializeComponent();
		}

		public event OnMarginChangeDelegate OnMarginChange;

		public Thickness MarginEx
		{
			get
			{
				return this.Margin;
			}
			set
			{
				this.Margin = value;
				// Fires on every set, even when the value is unchanged.
				if (OnMarginChange != null)
					OnMarginChange();
			}
		}

		// 方便在外部调节矩形属性的属性（因为InitializeComponent后外部无法找到this.rect控件）
		public Brush Fill
		{
			get
			{
				return rect.Fill;
			}
			set
			{
				rect.Fill = value;
			}
		}

		public Brush Stroke
		{
			get
			{
				return rect.Stroke;
			}
			set
			{
				rect.Stroke = value;
			}
		}

		/// <summary>
		/// This hides the inherited Opacity and acts only on the rectangle.
		/// </summary>
		public double Opacity
		{
			get
			{
				return rect.Opacity;
			}
			set
			{
				rect.Opacity = value;
			}
		}
	}
}
