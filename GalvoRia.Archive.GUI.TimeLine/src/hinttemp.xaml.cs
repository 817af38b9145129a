/*
 * Shows a floating time hint over a timeline. Setting PercentValue places the control at that
 * percentage of the width of the first child in its parent Grid, chosen by the child's full type
 * name. It then shifts the control left by the left margin of its inner currentPositionGrid. It
 * also maps 0 to 100 percent onto 0 to 86400 seconds and writes the result as hh:mm:ss into
 * timeText. IsResize decides, for one update only, whether ActualWidth or Width is read. Refresh
 * re-runs the setter, and the remaining properties forward brushes and thickness to timeText and
 * the two marker lines.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GalvoRia.Archive.GUI.TimeLine
{
    /// <summary>
    /// Логика взаимодействия для HintTemp.xaml
    /// </summary>
    public partial class HintTemp : UserControl
    {
        /// <summary>
        /// One-shot flag cleared at the end of every PercentValue assignment.
        /// </summary>
        private bool isResize;
        /// <summary>
        /// Not clamped; 100 maps to the full width and to 24:00:00 in the text.
        /// </summary>
        private double m_PercentValue = 0;

        internal HintTemp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set before assigning PercentValue so that one assignment reads Width instead of
        /// ActualWidth.
        /// </summary>
        internal bool IsResize
        {
            get { return isResize; }
            set
            {
                isResize = value;
            }
        }

        /// <summary>
        /// Posiotion of element relative definiton width
        /// </summary>
        internal double PercentValue
        {
            get { return m_PercentValue; }
            // Assumes Parent is a Grid with at least one child. If that child's type name matches
            // no case, Margin.Left is left unchanged.
            set
            {
                m_PercentValue = value;

                // Normally uses ActualWidth, the width after layout. While resizing it uses Width,
                // the assigned value, which is already current before the next layout pass.
                if (!isResize)
                {
                    // Matches on the full type name string, so a subclass or a renamed namespace
                    // falls through every case.
                    switch (((Grid)Parent).Children[0].GetType().ToString())
                    {
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine24h":
                            // For example, with ActualWidth 800 and PercentValue 10, Margin.Left
                            // becomes 80.
                            Margin = new Thickness(((TimeLine24h)((Grid)Parent).Children[0]).ActualWidth * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine12h":
                            Margin = new Thickness(((TimeLine12h)((Grid)Parent).Children[0]).ActualWidth * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine6h":
                            Margin = new Thickness(((TimeLine6h)((Grid)Parent).Children[0]).ActualWidth * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine3h":
                            Margin = new Thickness(((TimeLine3h)((Grid)Parent).Children[0]).ActualWidth * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine1h":
                            Margin = new Thickness(((TimeLine1h)((Grid)Parent).Children[0]).ActualWidth * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine30m":
                            Margin = new Thickness(((TimeLine30m)((Grid)Parent).Children[0]).ActualWidth * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine10m":
                            Margin = new Thickness(((TimeLine10m)((Grid)Parent).Children[0]).ActualWidth * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine5m":
                            Margin = new Thickness(((TimeLine5m)((Grid)Parent).Children[0]).ActualWidth * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine2m":
                            Margin = new Thickness(((TimeLine2m)((Grid)Parent).Children[0]).ActualWidth * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                    }
                }
                else
                {
                    // Same cases as above, reading the assigned Width instead of ActualWidth.
                    switch (((Grid)Parent).Children[0].GetType().ToString())
                    {
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine24h":
                            Margin = new Thickness(((TimeLine24h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine12h":
                            Margin = new Thickness(((TimeLine12h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine6h":
                            Margin = new Thickness(((TimeLine6h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine3h":
                            Margin = new Thickness(((TimeLine3h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine1h":
                            Margin = new Thickness(((TimeLine1h)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine30m":
                            Margin = new Thickness(((TimeLine30m)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine10m":
                            Margin = new Thickness(((TimeLine10m)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine5m":
                            Margin = new Thickness(((TimeLine5m)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                        case "GalvoRia.Archive.GUI.TimeLine.TimeLine2m":
                            Margin = new Thickness(((TimeLine2m)((Grid)Parent).Children[0]).Width * m_PercentValue / 100, Margin.Top, Margin.Right, Margin.Bottom);
                            break;
                    }
                }
                // Clears the flag so later assignments go back to ActualWidth.
                isResize = false;

                // At 10 percent the inner grid moves 69 * 10 / 100 = 6.9 to the right, with a
                // fixed top of 16.
                currentPositionGrid.Margin = new Thickness(69 * m_PercentValue / 100, 16, 0, 0);

                // Continuing the example, 80 - 6.9 = 73.1. The control moves left by exactly the
                // inner offset.
                this.Margin = new Thickness(this.Margin.Left - currentPositionGrid.Margin.Left, this.Margin.Top, this.Margin.Right, this.Margin.Bottom);

                #region Time Interval

                // Scales the percentage to seconds: 10 percent gives 8640.
                double time = 86400*m_PercentValue/100;

                // Each part is truncated by the int cast. Trace for 8640: h = 2, leaving 1440; m =
                // 24, leaving 0; the text is 02:24:00.
                var h = (int)(time / 3600);
                time -= h * 3600;
                var m = (int)(time / 60);
                time -= m * 60;

                // D2 pads each part to two digits. Fractions of a second are dropped by the int
                // cast.
                timeText.Text = String.Format("{0:D2}:{1:D2}:{2:D2}", h, m, (int)time);
                #endregion
            }
        }

        /// <summary>
        /// Assigning the property to itself re-runs the setter, recomputing position and text from
        /// the current widths.
        /// </summary>
        internal void Refresh()
        {
            PercentValue = PercentValue;
        }

        /// <summary>
        /// Leaves the mouse-enter event marked unhandled so later handlers still treat it as
        /// unhandled.
        /// </summary>
        internal void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = false;
        }

        #region Helper Datasets
        #region Propierty 
        /// <summary>
        /// Draw a borders of the element
        /// </summary>
        internal Brush HintStroke
        {
            // Forwards directly to timeText.LineColor without keeping a separate value here.
            get
            {
                return timeText.LineColor;
            }
            set
            {
                timeText.LineColor = value;
            }
        }
        /// <summary>
        /// Draw hint background
        /// </summary>
        internal Brush HintFill
        {
            // Forwards to timeText.PolygonFill.
            get
            {
                return timeText.PolygonFill;
            }
            set
            {
                timeText.PolygonFill = value;
            }
        }

        /// <summary>
        /// Forwards the text brush to timeText.TextColor.
        /// </summary>
        internal Brush HintTextForeground
        {
            get
            {
                return timeText.TextColor;
            }
            set
            {
                timeText.TextColor = value;
            }
        }
        /// <summary>
        /// The getter reads only upLine, while the setter applies the brush to both the upper and
        /// lower lines.
        /// </summary>
        internal Brush MarkerColor
        {
            get
            {
                return upLine.Stroke;
            }
            set
            {
                upLine.Stroke = value;
                downLine.Stroke = value;
            }
        }
        /// <summary>
        /// The getter reads only upLine, while the setter applies the thickness to both lines so
        /// they stay matched.
        /// </summary>
        internal double MarkerWidth
        {
            get
            {
                return upLine.StrokeThickness;
            }
            set
            {
                upLine.StrokeThickness = value;
                downLine.StrokeThickness = value;
            }
        }

        #endregion

        #endregion
    }
}
