/*
 * Builds a 24-hour ruler at 30-second resolution: 2880 grid columns, each with a tick and an
 * "HH:MM:SS" label, under a 2-pixel Grid bar and a transparent ListBox that span every column. The
 * constructor generates labels by stepping an hour, minute and second counter once per column.
 * hoursGrid_SizeChanged re-spreads the labels and recomputes PixelOfOneMinute, and
 * LineAndTextStroke recolors the ticks, the bar and the labels together. Items exposes the strip's
 * collection for placing entries on the ruler.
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
	/// Interaction logic for TimeLine2m.xaml
	/// </summary>
	public partial class TimeLine2m : UserControl, IGalvoRiaTimeLine
	{
        /// <summary>
        /// Fixed value for this control; the other rulers return 1, 8 and 48.
        /// </summary>
        public int Scope { get { return 720; } }

        private System.Windows.Shapes.Line onceLine = null;
        /** расчитывает количество пикселей в одной минуте **/
        private void PixelOfDayRecalculate(double NewPixelOfHour)
        {
            // Subtracts 70 pixels from the width before dividing by MINUTESOFADAY.
            this.PixelOfOneMinute = (NewPixelOfHour - 70) / Constants.MINUTESOFADAY;
        }

        ListBox listSpan = new ListBox();
        /// <summary>
        /// Drawn as the horizontal axis; the LineAndTextStroke setter recolors it as a Grid child.
        /// </summary>
        Grid testBackGrid = new Grid();

        internal TimeLine2m()
        {
            // Starting scale before layout: (575930 - 70) / MINUTESOFADAY = 575860 / MINUTESOFADAY
            // pixels per minute.
            PixelOfDayRecalculate(575930);

            InitializeComponent();

            // Counters for the next label; second only ever holds 0 or 3 and is printed with a
            // trailing 0, giving :00 or :30.
            int hour = 0;
            int minute = 0;
            int second = 0;

            // 2880 columns of 30 seconds cover 86400 seconds, exactly one day.
            for (int i = 0; i < 2880; i++)
            {
                parentGrid.ColumnDefinitions.Add(new ColumnDefinition());

                string hourText = String.Empty;
                int heightLine = 25;

                // Trace: i=0 gives "00:00:00", i=1 "00:00:30", i=2 "00:01:00", and the last
                // column, i=2879, gives "23:59:30".
                hourText = string.Format("{0:D2}:{1:D2}:{2}0", hour, minute, second);
                
                // Flips between the two half-minute positions after each label.
                if (second == 0)
                    second = 3;
                else
                    second = 0;

                // The minute advances only after a :30 label, that is on every second column.
                if (second != 3)
                    minute++;

                // Minute 60 rolls over into the next hour; hour itself is never wrapped, and the
                // loop ends at 23:59:30.
                if (minute > 59) { minute = 0; hour++; }
                
                Line vertLine = new Line();
                vertLine.X1 = 0;
                vertLine.X2 = 0;
                vertLine.Y1 = 0;
                vertLine.Y2 = heightLine;
                vertLine.Name = String.Format("minute{0}", i);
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
                    // hoursGrid's ActualWidth is 0 before layout, so this margin starts at 0 and
                    // is set properly on the first resize.
                    blockText.Margin = new Thickness(((hoursGrid.ActualWidth / 2880) * hoursGrid.Children.Count), 1, 0, 0);
                    hoursGrid.Children.Add(blockText);
                }
                
            }

            // The LineAndTextStroke getter reads this line's Stroke.
            onceLine = new Line();
            onceLine.X1 = 0;
            onceLine.Y1 = 0;
            onceLine.X2 = 230400;
            onceLine.Y2 = 0;
            onceLine.Stroke = System.Windows.Media.Brushes.Black;
            onceLine.StrokeThickness = 2;
            onceLine.SetValue(Grid.ColumnProperty, 0);
            onceLine.SetValue(Grid.ColumnSpanProperty, 1152);
            
            // A 2-pixel band, top-aligned and stretched across all 2880 columns, serves as the
            // horizontal rule.
            testBackGrid.Height = 2;
            testBackGrid.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            testBackGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            testBackGrid.Background = System.Windows.Media.Brushes.Black;
            testBackGrid.SetValue(Grid.ColumnSpanProperty, 2880);
            parentGrid.Children.Add(testBackGrid);

            listSpan.Height = 20;
            listSpan.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            listSpan.BorderThickness = new Thickness(0);
            // Style fetched by key from this control's Resources.
            listSpan.Style = (Style)Resources["Windows7ListStyle"];
            listSpan.Focusable = false;
            listSpan.Background = System.Windows.Media.Brushes.Transparent;
            ScrollViewer.SetHorizontalScrollBarVisibility(listSpan, ScrollBarVisibility.Hidden);

            // No Grid.Row is set, so the strip lies in row 0, above the ticks in row 1, across
            // every column.
            listSpan.SetValue(Grid.ColumnSpanProperty, 2880);

            parentGrid.Children.Add(listSpan);
        }
        internal TimeLine2m(System.Windows.Media.Brush LineColor)
            : this()
        {
            // Runs after all ticks, labels and the bar exist, so the setter reaches every one of
            // them.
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

                for (int i = 0; i < parentGrid.Children.Count; i++)
                {
                    // Exact-type tests: ticks take the value as Stroke and the bar as Background,
                    // while the ListBox matches neither.
                    if (parentGrid.Children[i].GetType() == typeof(Line))
                    {
                        ((Line)parentGrid.Children[i]).Stroke = value;
                    }
                    if (parentGrid.Children[i].GetType() == typeof(Grid))
                    {
                        ((Grid)parentGrid.Children[i]).Background = value;
                    }
                }

                #endregion

                #region Hours under vertical lines color setting

                for (int i = 0; i < hoursGrid.Children.Count; i++)
                {
                    // Only TextBlock children of hoursGrid take the new Foreground.
                    if (hoursGrid.Children[i].GetType() == typeof(TextBlock))
                    {
                        ((TextBlock)hoursGrid.Children[i]).Foreground = value;
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Moves label i to i/2880 of hoursGrid's width, so a 5760-pixel width puts label 10 at 20
        /// pixels; relies on the first 2880 children of hoursGrid being the constructor's labels.
        /// </summary>
        private void hoursGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            for (int i = 0; i < 2880; i++)
            {
                ((TextBlock)hoursGrid.Children[i]).Margin = new Thickness((hoursGrid.ActualWidth / 2880) * i, 1, 0, 0);
            }
            onceLine.X2 = this.ActualWidth;
            // The scale follows the whole control's width: (ActualWidth - 70) / MINUTESOFADAY.
            PixelOfDayRecalculate(this.ActualWidth);
        }

        /// <summary>
        /// The ListBox's own collection; items added here appear in the strip.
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
