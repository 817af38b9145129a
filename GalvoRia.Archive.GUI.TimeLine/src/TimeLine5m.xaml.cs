/*
 * Builds a horizontal day ruler in WPF. The constructor adds one parentGrid column for each of
 * MINUTESOFADAY steps. Each column gets a short tick in row 1 and a matching "HH:MM" label in
 * hoursGrid. It then adds a thin bar and a transparent list strip across all columns; callers fill
 * the strip through Items. hoursGrid_SizeChanged spreads the labels over the new width and
 * recomputes PixelOfOneMinute, and LineAndTextStroke recolors the ticks, bar and labels in one
 * pass.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using GalvoRia.Archive.WriterBase;

namespace GalvoRia.Archive.GUI.TimeLine
{
    public  partial class TimeLine5m : IGalvoRiaTimeLine
    {
        /// <summary>
        /// Created in the constructor to span every column; its end is stretched to the control
        /// width on each resize, and the LineAndTextStroke getter reads its stroke.
        /// </summary>
        private Line onceLine;

        public int Scope
        {
            get
            {
                return 288;
            }
        }


        /// <summary>
        /// Pixels per minute of the day, set by PixelOfDayRecalculate: first from a fixed width in
        /// the constructor, then from the real width after each resize.
        /// </summary>
        public double PixelOfOneMinute { get; set; }

        private ListBox listSpan=new ListBox();

        private Grid testBackGrid=new Grid();

        /// <summary>
        /// Takes 70 pixels off the given width and divides the rest by MINUTESOFADAY; a width of
        /// 1510 leaves 1440 pixels to share among the day's minutes.
        /// </summary>
        private void PixelOfDayRecalculate(double NewPixelOfHour)
        {
            this.PixelOfOneMinute = (NewPixelOfHour - 70) / Constants.MINUTESOFADAY;
        }

        internal TimeLine5m()
        {

            // Runs before InitializeComponent because it touches no XAML element, so
            // PixelOfOneMinute already holds 230060 / MINUTESOFADAY before any layout.
            PixelOfDayRecalculate(230130);
            // Must precede the loop, since it creates parentGrid, hoursGrid and the resources read
            // further down.
            InitializeComponent();
           
            int hours = Constants.ZERO;
            int minutes = Constants.ZERO;
            string text = string.Empty;

            for (int i = Constants.ZERO; i < Constants.MINUTESOFADAY; i++)
            {
                
                parentGrid.ColumnDefinitions.Add(new ColumnDefinition());
                text = string.Empty;
                int height = 25;
                text = string.Format("{0:D2}:{1:D2}", hours, minutes);
                
                // The minute counter goes back to zero and the hour goes up once the minutes pass
                // MINUTESOFHOUR - 1, so the labels run 00:00, 00:01, and so on, and a new hour
                // starts after the last minute of each hour.
                minutes++;
                if (minutes > Constants.MINUTESOFHOUR - 1)
                {
                    minutes = Constants.ZERO;
                    hours++;
                }

              
                
                Line line = new Line();
                line.X1 = Constants.ZERO;
                line.X2 = Constants.ZERO;
                line.Y1 = Constants.ZERO;
                line.Y2 = height;
                line.Name = string.Format("minute{0}", i);
                line.Stroke = Brushes.Black;
                line.StrokeThickness = Constants.ONE;
                // Name and Tag both carry the column index i, tying each tick to its column.
                line.Tag = i;

                
                line.SetValue(Grid.ColumnProperty, i);
                line.SetValue(Grid.RowProperty, Constants.ONE);
                
                parentGrid.Children.Add(line);

                // The formatted text is never empty, so each iteration adds exactly one label;
                // hoursGrid_SizeChanged depends on this one-label-per-index order.
                if (text != string.Empty)
                {

                    TextBlock block = new TextBlock();
                    block.Text = text;
                    block.SetValue(Grid.RowProperty, Constants.ONE);
                    block.SetValue(Grid.ColumnProperty, i);
                    // hoursGrid has not been laid out yet, so ActualWidth is 0 and every label
                    // starts at left offset 0 until hoursGrid_SizeChanged places it.
                    block.Margin = new Thickness(hoursGrid.ActualWidth / Constants.MINUTESOFADAY * hoursGrid.Children.Count, Constants.ONE, Constants.ZERO, Constants.ZERO);

                    hoursGrid.Children.Add(block);
                }

            }

            onceLine = new Line();
            onceLine.X1 = Constants.ZERO;
            onceLine.Y1 = Constants.ZERO;
            onceLine.X2 = 230400;
            onceLine.Y2 = Constants.ZERO;
            onceLine.Stroke = Brushes.Black;
            onceLine.StrokeThickness = Constants.HEIGHT2;
            onceLine.SetValue(Grid.ColumnSpanProperty, Constants.MINUTESOFADAY);

            // A 2-pixel bar along the top of all columns; as a Grid child of parentGrid, the
            // LineAndTextStroke setter recolors it through its Background.
            testBackGrid.Height = 2;
            testBackGrid.VerticalAlignment = VerticalAlignment.Top;
            testBackGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            testBackGrid.Background = Brushes.Black;
            testBackGrid.SetValue(Grid.ColumnSpanProperty, Constants.MINUTESOFADAY);
            parentGrid.Children.Add(testBackGrid);

            listSpan.Height = 20;
            listSpan.VerticalAlignment = VerticalAlignment.Top;
            listSpan.BorderThickness = new Thickness(0);
            // The as-cast leaves Style null when the resource is missing or is not a Style, and
            // the list then keeps its default look.
            listSpan.Style=Resources["Windows7ListStyle"] as Style;
            // Not focusable and with its horizontal scroll bar hidden, so the strip is shown as a
            // row and not used for input.
            listSpan.Focusable = false;
            listSpan.Background=Brushes.Transparent;
            ScrollViewer.SetHorizontalScrollBarVisibility(listSpan, ScrollBarVisibility.Hidden);

            listSpan.SetValue(Grid.ColumnSpanProperty, Constants.MINUTESOFADAY);

            parentGrid.Children.Add(listSpan);

        }

        /// <summary>
        /// Chains to the parameterless constructor first, so every tick, the bar and every label
        /// exist before the setter recolors them.
        /// </summary>
        internal TimeLine5m(Brush LineColor):this()
        {
            LineAndTextStroke = LineColor;
        }

        public Brush LineAndTextStroke{
            get{
                return onceLine.Stroke;
            }
            set
            {
                // Compares exact runtime types, so subclasses of Line, Grid or TextBlock are not
                // matched, and the ListBox keeps its own colours.
                for (int i = 0; i < parentGrid.Children.Count; i++)
                {
                    if (parentGrid.Children[i].GetType() == typeof(Line))
                    {
                            ((Line)parentGrid.Children[i]).Stroke = value;
                    }

                    if (parentGrid.Children[i].GetType() == typeof(Grid))
                    {
                        ((Grid)parentGrid.Children[i]).Background = value;
                    }
                }

                for (int i = 0; i < hoursGrid.Children.Count; i++)
                {
                    if (hoursGrid.Children[i].GetType() == typeof(TextBlock))
                    {
                        ((TextBlock)hoursGrid.Children[i]).Foreground = value;
                    }
                }
            }
        }

        /// <summary>
        /// Reaches labels by index and casts them to TextBlock. Label i moves to ActualWidth /
        /// MINUTESOFADAY × i, so in a 2880-pixel hoursGrid label 10 sits at 28800 / MINUTESOFADAY
        /// pixels.
        /// </summary>
        private void hoursGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            for (int i = Constants.ZERO; i < Constants.MINUTESOFADAY; i++)
            {
                ((TextBlock)hoursGrid.Children[i]).Margin = new Thickness(hoursGrid.ActualWidth / Constants.MINUTESOFADAY * i, Constants.ONE, Constants.ZERO, Constants.ZERO);
            }
            // Uses the whole control's width, not hoursGrid's, for both the line end and the
            // per-minute scale.
            onceLine.X2 = this.ActualWidth;

            PixelOfDayRecalculate(this.ActualWidth);
        }

        /// <summary>
        /// Read-only access to the strip's items; whatever callers add is shown in the list across
        /// all columns.
        /// </summary>
        public ItemCollection Items
        {
            get { return listSpan.Items; }
           
        }

    }
}
