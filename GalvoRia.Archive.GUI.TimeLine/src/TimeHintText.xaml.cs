/*
 * A WPF user control that shows a time label next to a polygon, and exposes the label text, its
 * colour and the polygon's outline and fill as properties that read and write those XAML elements
 * directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalvoRia.Archive.GUI.TimeLine {
    /// <summary>
    /// TimeHintText.xaml 的交互逻辑
    /// </summary>
    public partial class TimeHintText : UserControl {

        public TimeHintText()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Backs Percent; setting Percent only stores the number and does not change any element
        /// here.
        /// </summary>
        private double m_Percent = 0;

        internal string Text
        {
            get => this.timeText.Text; 
            set => this.timeText.Text = value; 
        }

        internal double Percent
        {
            get=>this.m_Percent;
            set=>this.m_Percent = value;
        }

        internal Brush TextColor { 
            get => this.timeText.Foreground; 
            set => this.timeText.Foreground = value; 
        }

        /// <summary>
        /// LineColor and PolygonFill act on the same polygon.
        /// </summary>
        internal Brush LineColor { 
            get => this.polygonText.Stroke; 
            set => this.polygonText.Stroke = value; 
        }

        internal Brush PolygonFill { 
            get => this.polygonText.Fill; 
            set => this.polygonText.Fill = value; 
        }
    }
}
