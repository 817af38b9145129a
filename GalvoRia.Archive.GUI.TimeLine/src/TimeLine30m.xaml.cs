/*
 * Builds a 24-hour ruler in ten-minute steps: 144 grid columns, each with a tick and an "HH:M0"
 * label, plus a thick horizontal rule and a transparent ListBox that span all of them. The
 * constructor generates labels from an hour and tens-of-minutes counter, then adds the rule and
 * the strip to parentGrid. hoursGrid_SizeChanged re-spreads the labels and recomputes
 * PixelOfOneMinute from the control width. LineAndTextStroke recolors rule, ticks and labels, and
 * Items is the strip's collection.
 */
namespace GalvoRia.Archive.GUI.TimeLine
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;
	using System.Windows.Media;
	using System.Windows.Shapes;
	using System;
	using GalvoRia.Archive.WriterBase;
	
	/// <summary>
	/// Interaction logic for TimeLine30m.xaml
	/// </summary>
	public partial class TimeLine30m : UserControl, IGalvoRiaTimeLine
	{
        /// <summary>
        /// Fixed value for this control; the sibling rulers return 1, 8 and 720.
        /// </summary>
        public int Scope { get { return 48; } }

        private System.Windows.Shapes.Line onceLine = null;
        /** расчитывает количество пикселей в одной минуте **/
        private void PixelOfDayRecalculate(double NewPixelOfHour)
        {
            // Removes 70 pixels from the width, then spreads the rest over MINUTESOFADAY.
            this.PixelOfOneMinute = (NewPixelOfHour - 70) / Constants.MINUTESOFADAY;
        }

        ListBox listSpan = new ListBox();

        internal TimeLine30m()
        {
            // Starting scale before layout: (38330 - 70) / MINUTESOFADAY = 38260 / MINUTESOFADAY
            // pixels per minute.
            PixelOfDayRecalculate(38330);

            InitializeComponent();

            // minute counts tens of minutes, from 0 to 5, and is printed followed by a 0.
            int hour = 0;
            int minute = 0;

            // 144 columns of ten minutes make up 24 hours.
            for (int i = 0; i < 144; i++)
            {
                parentGrid.ColumnDefinitions.Add(new ColumnDefinition());

                string hourText = String.Empty;
                int heightLine = 25;

                // Trace: i=0 gives "00:00", i=1 "00:10", i=5 "00:50", i=6 "01:00", and the last
                // column, i=143, gives "23:50".
                hourText = string.Format("{0:D2}:{1}0", hour, minute);
                minute++;

                // After the :50 label the tens digit returns to 0 and the hour advances.
                if (minute > 5) { minute = 0; hour++; }

                Line vertLine = new Line();
                vertLine.X1 = 0;
                vertLine.X2 = 0;
                vertLine.Y1 = 0;
                vertLine.Y2 = heightLine;
                vertLine.Name = String.Format("hour{0}", i);
                vertLine.Stroke = System.Windows.Media.Brushes.Black;
                vertLine.StrokeThickness = 1;
                vertLine.Tag = i;
                vertLine.SetValue(Grid.ColumnProperty, i);
                vertLine.SetValue(Grid.RowProperty, 1);

                parentGrid.Children.Add(vertLine);

                //отрисовка текста над линией
                if (hourText != String.Empty)
                {
                    TextBlock blockText = new TextBlock();
                    blockText.Text = hourText;
                    blockText.SetValue(Grid.RowProperty, 1);
                    blockText.SetValue(Grid.ColumnProperty, i);
                    // Zero before the first layout, since hoursGrid has no width yet;
                    // hoursGrid_SizeChanged sets the real offset.
                    blockText.Margin = new Thickness(((hoursGrid.ActualWidth / 144) * hoursGrid.Children.Count), 1, 0, 0);
                    hoursGrid.Children.Add(blockText);
                }
            }

            // 2-pixel rule over all 144 columns; its Stroke is what the LineAndTextStroke getter
            // returns.
            onceLine = new Line();
            onceLine.X1 = 0;
            onceLine.Y1 = 0;
            onceLine.X2 = 38400;
            onceLine.Y2 = 0;
            onceLine.Stroke = System.Windows.Media.Brushes.Black;
            onceLine.StrokeThickness = 2;
            onceLine.SetValue(Grid.ColumnSpanProperty, 144);
            parentGrid.Children.Add(onceLine);

            listSpan.Height = 20;
            listSpan.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            listSpan.BorderThickness = new Thickness(0);
            // Style looked up by key in this control's Resources.
            listSpan.Style = (Style)Resources["Windows7ListStyle"];
            listSpan.Focusable = false;
            listSpan.Background = System.Windows.Media.Brushes.Transparent;
            ScrollViewer.SetHorizontalScrollBarVisibility(listSpan, ScrollBarVisibility.Hidden);

            // Row 0 by default, so the strip lies above the ticks in row 1, across every column.
            listSpan.SetValue(Grid.ColumnSpanProperty, 144);

            parentGrid.Children.Add(listSpan);
        }
        internal TimeLine30m(System.Windows.Media.Brush LineColor)
            : this()
        {
            // Called after the whole ruler is built, so every tick and label takes the colour.
            this.LineAndTextStroke = LineColor;
        }
        public double PixelOfOneMinute { get; set; }
        public System.Windows.Media.Brush LineAndTextStroke
        {
            get
            {
                return onceLine.Stroke;
            }
            set
            {
                #region Vertical lines color setting

                // Exact-type test: ticks and the rule are Lines and take the stroke, while the
                // ListBox is skipped.
                for (int i = 0; i < parentGrid.Children.Count; i++)
                {
                    if (parentGrid.Children[i].GetType() == typeof(Line))
                    {
                        ((Line)parentGrid.Children[i]).Stroke = value;
                    }
                }
                #endregion

                #region Hours under vertical lines color setting

                for (int i = 0; i < hoursGrid.Children.Count; i++)
                {
                    // Only the TextBlock labels in hoursGrid take the new Foreground.
                    if (hoursGrid.Children[i].GetType() == typeof(TextBlock))
                    {
                        ((TextBlock)hoursGrid.Children[i]).Foreground = value;
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Places label i at i/144 of hoursGrid's width, so a 1440-pixel width puts label 30 at
        /// 300; expects the first 144 children of hoursGrid to be the constructor's labels.
        /// </summary>
        private void hoursGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            for (int i = 0; i < 144; i++)
            {
                ((TextBlock)hoursGrid.Children[i]).Margin = new Thickness((hoursGrid.ActualWidth / 144) * i, 1, 0, 0);
            }
            // The rule and the minute scale follow the whole control's width.
            onceLine.X2 = this.ActualWidth;
            PixelOfDayRecalculate(this.ActualWidth);
        }

        /// <summary>
        /// Live item collection of the strip; entries added here show on the ruler.
        /// </summary>
        public System.Windows.Controls.ItemCollection Items
        {
            get
            {
                return this.listSpan.Items;
            }
        }

    }
}
