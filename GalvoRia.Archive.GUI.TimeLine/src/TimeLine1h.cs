/*
 * Builds a ten-minute-step ruler of 144 columns. Each column gets a tick Line in parentGrid and an
 * "hh:m0" TextBlock in hoursGrid, and a thick baseline plus a transparent ListBox span them all.
 * Callers fill the ListBox through Items and read PixelOfOneMinute, which the constructor seeds
 * from a fixed width and hoursGrid_SizeChanged recomputes from ActualWidth. LineAndTextStroke
 * recolours ticks, baseline and labels in one pass, and the Brush constructor applies it after the
 * default build. The literal 144 is repeated in the loops, column spans and margin maths, so all
 * of them must change together.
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
    public partial class TimeLine1h : UserControl, IGalvoRiaTimeLine
    {
        private Line onceLine;
		/// <summary>
		/// Returns the fixed value 24.
		/// </summary>
		public int Scope
        {
            get
            {
                return 24;
            }
        }

        /// <summary>
        /// Removes 70 pixels from the width and spreads the rest across Constants.MINUTESOFADAY;
        /// the seed 19130 leaves 19060.
        /// </summary>
        private void PixelOfDayRecalculate(double NewPixelOfHour)
        {
            PixelOfOneMinute = (NewPixelOfHour - 70) / Constants.MINUTESOFADAY;
        }

        private ListBox listSpan = new ListBox();

        internal TimeLine1h()
        {
            PixelOfDayRecalculate(19130);
            InitializeComponent();

            // mm counts tens of minutes: it runs 0 to 5 and then rolls hh forward, so labels go
            // 00:00, 00:10, ..., 00:50, 01:00, and column 143 reads 23:50.
            int hh = 0, mm=0;

            for (int i = 0; i < 144; i++)
            {
                parentGrid.ColumnDefinitions.Add(new ColumnDefinition());

                //Определяем текст и длину разметки
                string lableOfSpan = string.Empty;
                int heightOfSpan = 25;
                // The "{1}0" format appends a literal zero to the single digit, so mm = 3 shows as
                // "30".
                lableOfSpan = string.Format("{0:D2}:{1}0",hh,mm);
                
                mm++;
                if (mm > 5)
                {
                    mm = 0;
                    hh++;
                }

                Line lineOfSpan = new Line();
                lineOfSpan.X1 = 0; 
                lineOfSpan.X2 = 0;
                lineOfSpan.Y1 = 0;
                lineOfSpan.Y2 = heightOfSpan;
                lineOfSpan.Name = string.Format("hour{0}", i);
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
                    // Children.Count equals i here. ActualWidth is zero before layout, so margins
                    // start at zero until hoursGrid_SizeChanged spreads them.
                    textOfSpan.Margin = new Thickness((hoursGrid.ActualWidth / 144) * hoursGrid.Children.Count, 1, 0, 0);
                    hoursGrid.Children.Add(textOfSpan);
                }
            }

            onceLine = new Line();
            onceLine.X1 = 0;
            onceLine.Y1 = 0;
            // 19200 is just the starting length; hoursGrid_SizeChanged sets X2 to the control's
            // width.
            onceLine.X2 = 19200;
            onceLine.Y2 = 0;
            onceLine.Stroke = Brushes.Black;
            onceLine.StrokeThickness = 2;
            onceLine.SetValue(Grid.ColumnSpanProperty, 144);
            parentGrid.Children.Add(onceLine);

            listSpan.Height = 20;
            listSpan.VerticalAlignment = VerticalAlignment.Top;
            listSpan.BorderThickness = new Thickness(0);
            // Must come after InitializeComponent, which loads the XAML resources read here.
            listSpan.Style = (Style)this.Resources["Windows7ListStyle"];
            listSpan.Focusable = false;
            listSpan.Background = Brushes.Transparent;
            ScrollViewer.SetHorizontalScrollBarVisibility(listSpan, ScrollBarVisibility.Hidden);   // выключаем ScrollBar
            ScrollViewer.SetVerticalScrollBarVisibility(listSpan, ScrollBarVisibility.Hidden);      // выключаем ScrollBar
            listSpan.SetValue(Grid.ColumnSpanProperty, 144);

            parentGrid.Children.Add(listSpan);
        }

        internal TimeLine1h(Brush LineColor) : this() 
        {
            LineAndTextStroke = LineColor;
        }

        private void hoursGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Casts by index, so hoursGrid must hold exactly the 144 labels in order. Label i
            // moves to width / 144 * i; for example, a hoursGrid 1440 wide puts label 6 at 60.
            for (int i = 0; i < 144; i++)
            {
                ((TextBlock)hoursGrid.Children[i]).Margin = new Thickness((this.hoursGrid.ActualWidth / 144) * i, 1, 0, 0);
            }
            onceLine.X2 = this.ActualWidth;
            PixelOfDayRecalculate(this.ActualWidth);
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
                    // An exact type match recolours the ticks and the baseline, leaving the
                    // ListBox untouched.
                    if (parentGrid.Children[i].GetType() == typeof(Line))
                    {
                        ((Line)parentGrid.Children[i]).Stroke = value;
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

        /// <summary>
        /// The live item collection of the overlay ListBox that spans the whole ruler.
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
