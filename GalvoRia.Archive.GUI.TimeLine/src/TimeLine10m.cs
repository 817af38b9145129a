/*
 * Builds a minute-level timeline with one column per Constants.MINUTESOFADAY. Each column gets a
 * tick Line in parentGrid and an "hh:mm" TextBlock in hoursGrid, and a 2-unit black Grid bar plus
 * a transparent ListBox span all columns on top. Callers fill that ListBox through Items and read
 * PixelOfOneMinute, which the constructor seeds from a fixed width and hoursGrid_SizeChanged
 * recomputes from the control's width. LineAndTextStroke recolours ticks, bar and labels together,
 * and the Brush constructor applies it after the default build.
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
    public partial class TimeLine10m : UserControl, IGalvoRiaTimeLine
    {
        private Line onceLine;
        /// <summary>
        /// Uses integer division of Constants.MINUTESOFADAY by ten.
        /// </summary>
        public int Scope
        {
            get
            {
                return Constants.MINUTESOFADAY / 10;
            }
        }

        /// <summary>
        /// Takes a total pixel width, removes 70 pixels and spreads the rest over every minute of
        /// the day; for example, 115130 leaves 115060 to be divided by Constants.MINUTESOFADAY.
        /// </summary>
        private void PixelOfDayRecalculate(double NewPixelOfHour)
        {
            PixelOfOneMinute = (NewPixelOfHour - 70) / Constants.MINUTESOFADAY;
        }

        private ListBox listSpan = new ListBox();
        /// <summary>
        /// A thin bar drawn as a Grid background across all columns; LineAndTextStroke finds it by
        /// its exact Grid type.
        /// </summary>
        private Grid testBackGrid = new Grid();

        internal TimeLine10m()
        {
            // Seeds PixelOfOneMinute before any layout so it has a value until the first size
            // change.
            PixelOfDayRecalculate(115130);
            InitializeComponent();

            // These are the label clock counters: mm advances every column and rolls into hh after
            // 59, so columns read 00:00, 00:01, ..., 00:59, 01:00.
            int hh = 0, mm = 0;

            for (int i = 0; i < Constants.MINUTESOFADAY; i++)
            {
                parentGrid.ColumnDefinitions.Add(new ColumnDefinition());

                //Определяем текст и длину разметки
                string lableOfSpan = string.Empty;
                int heightOfSpan = 25;
                lableOfSpan = string.Format("{0:D2}:{1:D2}", hh, mm);
                mm++;
                if (mm > 59)
                {
                    mm = 0;
                    hh++;
                }

                Line lineOfSpan = new Line();
                lineOfSpan.X1 = 0;
                lineOfSpan.X2 = 0;
                lineOfSpan.Y1 = 0;
                lineOfSpan.Y2 = heightOfSpan;
                lineOfSpan.Name = string.Format("minute{0}", i);
                lineOfSpan.Stroke = Brushes.Black;
                lineOfSpan.StrokeThickness = 1;
                lineOfSpan.Tag = i;
                lineOfSpan.SetValue(Grid.ColumnProperty, i);
                lineOfSpan.SetValue(Grid.RowProperty, 1);
                
                parentGrid.Children.Add(lineOfSpan);

                if (lableOfSpan != string.Empty)
                {
                    TextBlock textOfSpan = new TextBlock();
                    textOfSpan.Text = lableOfSpan;
                    textOfSpan.SetValue(Grid.RowProperty, 1);
                    textOfSpan.SetValue(Grid.ColumnProperty, i);
                    // Children.Count equals i here since one label is added per pass. ActualWidth
                    // is zero before the first layout, so margins start at zero until
                    // hoursGrid_SizeChanged spreads them.
                    textOfSpan.Margin = new Thickness((hoursGrid.ActualWidth / Constants.MINUTESOFADAY) * hoursGrid.Children.Count, 1, 0, 0);
                    hoursGrid.Children.Add(textOfSpan);
                }
            }

            onceLine = new Line();
            onceLine.X1 = 0;
            onceLine.Y1 = 0;
            onceLine.X2 = 115200;
            onceLine.Y2 = 0;
            onceLine.Stroke = Brushes.Black;
            onceLine.StrokeThickness = 2;
            onceLine.SetValue(Grid.ColumnSpanProperty, Constants.MINUTESOFADAY);
            // With no row set, the bar sits in row 0, pinned to the top at a fixed height of 2.
            testBackGrid.Height = 2;
            testBackGrid.VerticalAlignment = VerticalAlignment.Top;
            testBackGrid.HorizontalAlignment = HorizontalAlignment.Stretch;

            testBackGrid.Background = Brushes.Black;
            testBackGrid.SetValue(Grid.ColumnSpanProperty, Constants.MINUTESOFADAY);

            parentGrid.Children.Add(testBackGrid);

            listSpan.Height = 20;
            listSpan.VerticalAlignment = VerticalAlignment.Top;
            listSpan.BorderThickness = new Thickness(0);
            // Resources declared in XAML are loaded by InitializeComponent, so this lookup must
            // come after that call.
            listSpan.Style = (Style)this.Resources["Windows7ListStyle"];
            listSpan.Focusable = false;
            listSpan.Background = Brushes.Transparent;
            ScrollViewer.SetHorizontalScrollBarVisibility(listSpan, ScrollBarVisibility.Hidden);   // выключаем ScrollBar
            ScrollViewer.SetVerticalScrollBarVisibility(listSpan, ScrollBarVisibility.Hidden);      // выключаем ScrollBar
            // Spanning all columns lets the list lie over the whole ruler in row 0.
            listSpan.SetValue(Grid.ColumnSpanProperty, Constants.MINUTESOFADAY);

            parentGrid.Children.Add(listSpan);
        }

        internal TimeLine10m(Brush LineColor) : this() 
        {
            LineAndTextStroke = LineColor;
        }

        public double PixelOfOneMinute
		{
			get;
			set;
		}

        public Brush LineAndTextStroke
        {
            get
            {
                return this.onceLine.Stroke;
            }
            set
            {
                for (int i = 0; i < this.parentGrid.Children.Count; i++)
                {
                    // These are exact type checks: the ListBox is neither a Line nor a Grid, so it
                    // keeps its transparent background while ticks get Stroke and the bar gets
                    // Background.
                    if (parentGrid.Children[i].GetType() == typeof(Line))
                    {
                        ((Line)parentGrid.Children[i]).Stroke = value;
                    }

                    if (parentGrid.Children[i].GetType() == typeof(Grid))
                    {
                        ((Grid)parentGrid.Children[i]).Background = value;
                    }
                }
                for (int i = 0; i < this.hoursGrid.Children.Count; i++)
                {
                    if (hoursGrid.Children[i].GetType() == typeof(TextBlock))
                    {
                        ((TextBlock)hoursGrid.Children[i]).Foreground = value;
                    }
                }
            }

        }

        internal void hoursGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Indexes hoursGrid children as TextBlocks, so that panel must hold exactly the labels
            // in creation order. Label i moves to width / MINUTESOFADAY * i, while
            // PixelOfOneMinute is based on the whole control's ActualWidth.
            for (int i = 0; i < Constants.MINUTESOFADAY; i++)
            {
                ((TextBlock)hoursGrid.Children[i]).Margin = new Thickness((this.hoursGrid.ActualWidth / Constants.MINUTESOFADAY) * i, 1, 0, 0);
            }
            onceLine.X2 = this.ActualWidth;
            PixelOfDayRecalculate(this.ActualWidth);
        }

        /// <summary>
        /// The live collection of the overlay ListBox; items added here appear in the strip above
        /// the ticks.
        /// </summary>
        public ItemCollection Items
        {
            get
            {
                return listSpan.Items;
            }
        }

    }


}
