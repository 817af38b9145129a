/*
 * Builds a 24-hour ruler in half-hour steps: 48 grid columns, each with a tick and an "HH:00" or
 * "HH:30" label, plus a thick horizontal rule and a transparent ListBox spanning all columns. The
 * constructor creates the labels from a single hour counter, then adds the rule and the strip to
 * parentGrid. When hoursGrid is resized, the labels are spread evenly again and PixelOfOneMinute
 * is recomputed from the control width. LineAndTextStroke recolors rule, ticks and labels
 * together, and Items exposes the strip's collection.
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
	/// Interaction logic for TimeLine3h.xaml
	/// </summary>
	public partial class TimeLine3h : UserControl, IGalvoRiaTimeLine
	{
        /// <summary>
        /// Fixed value for this control; the sibling rulers return 1, 48 and 720.
        /// </summary>
        public int Scope { get { return 8; } }

        private System.Windows.Shapes.Line onceLine = null;
        /** расчитывает количество пикселей в одной минуте **/
        private void PixelOfDayRecalculate(double NewPixelOfHour)
        {
            // Takes 70 pixels off the width before dividing by MINUTESOFADAY.
            this.PixelOfOneMinute = (NewPixelOfHour - 70) / Constants.MINUTESOFADAY;
        }

        ListBox listSpan = new ListBox();

        internal TimeLine3h()
        {
            // Starting scale before layout: (6330 - 70) / MINUTESOFADAY = 6260 / MINUTESOFADAY
            // pixels per minute.
            PixelOfDayRecalculate(6330);

            InitializeComponent();

            // Advanced only after each :30 label, so it stays one hour behind for two columns.
            int hour = 0;

            // 48 half-hour columns cover one day.
            for (int i = 0; i < 48; i++)
            {
                parentGrid.ColumnDefinitions.Add(new ColumnDefinition());

                string hourText = String.Empty;
                int heightLine = 25;

                // Even columns show the full hour and odd ones the half hour: i=0 "00:00", i=1
                // "00:30", i=2 "01:00", up to i=47 "23:30".
                if (i == 0 || i % 2 == 0)
                {
                    hourText = string.Format("{0:D2}:00", hour);
                }
                else
                {
                    hourText = string.Format("{0:D2}:30", hour);
                    hour++;
                }    

                Line vertLine = new Line();
                vertLine.X1 = 0;
                vertLine.X2 = 0;
                vertLine.Y1 = 0;
                vertLine.Y2 = heightLine;
                // Name and Tag hold the column index, not the hour, since there are two columns
                // per hour.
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
                    // hoursGrid's ActualWidth is 0 before layout, so this starts at 0 until the
                    // first resize.
                    blockText.Margin = new Thickness(((hoursGrid.ActualWidth / 48) * hoursGrid.Children.Count), 1, 0, 0);
                    hoursGrid.Children.Add(blockText);
                }
            }

            // Thick rule over all 48 columns; the LineAndTextStroke getter reports its Stroke.
            onceLine = new Line();
            onceLine.X1 = 0;
            onceLine.Y1 = 0;
            onceLine.X2 = 6400;
            onceLine.Y2 = 0;
            onceLine.Stroke = System.Windows.Media.Brushes.Black;
            onceLine.StrokeThickness = 2;
            onceLine.SetValue(Grid.ColumnSpanProperty, 48);
            parentGrid.Children.Add(onceLine);

            listSpan.Height = 20;
            listSpan.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            listSpan.BorderThickness = new Thickness(0);
            // Style fetched by key from this control's Resources.
            listSpan.Style = (Style)Resources["Windows7ListStyle"];
            listSpan.Focusable = false;
            listSpan.Background = System.Windows.Media.Brushes.Transparent;
            ScrollViewer.SetHorizontalScrollBarVisibility(listSpan, ScrollBarVisibility.Hidden);

            // Without a Grid.Row the strip sits in row 0, above the ticks in row 1, across every
            // column.
            listSpan.SetValue(Grid.ColumnSpanProperty, 48);

            parentGrid.Children.Add(listSpan);
        }
        internal TimeLine3h(System.Windows.Media.Brush LineColor)
            : this()
        {
            // Runs after the ruler is fully built, so every tick and label is recolored.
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

                // Exact-type test: the ticks and the rule take the stroke, while the ListBox does
                // not match.
                for (int i = 0; i < parentGrid.Children.Count; i++)
                {
                    if (parentGrid.Children[i].GetType() == typeof(Line))
                    {
                        ((Line)parentGrid.Children[i]).Stroke = value;
                    }
                }
                #endregion

                #region Hours under vertical lines color setting

                // Only TextBlock children of hoursGrid take the new Foreground.
                for (int i = 0; i < hoursGrid.Children.Count; i++)
                {
                    if (hoursGrid.Children[i].GetType() == typeof(TextBlock))
                    {
                        ((TextBlock)hoursGrid.Children[i]).Foreground = value;
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Places label i at i/48 of hoursGrid's width, so 960 pixels gives 20 per slot and puts
        /// label 3 at 60; expects the first 48 children of hoursGrid to be the labels.
        /// </summary>
        private void hoursGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            for (int i = 0; i < 48; i++)
            {
                ((TextBlock)hoursGrid.Children[i]).Margin = new Thickness((hoursGrid.ActualWidth / 48) * i, 1, 0, 0);
            }
            // The rule and the scale use the whole control's width, not hoursGrid's.
            onceLine.X2 = this.ActualWidth;
            PixelOfDayRecalculate(this.ActualWidth);
        }

        /// <summary>
        /// The strip's live collection; items added here appear on the ruler.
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
