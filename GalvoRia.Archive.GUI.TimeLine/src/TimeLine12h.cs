/*
 * Builds an hourly timeline with one column per Constants.HOURSOFADAY. Each column holds a tick
 * Line in parentGrid and an "hh:00" TextBlock in hoursGrid, and a thick baseline plus a
 * transparent ListBox span all columns. Callers fill the ListBox through Items and read
 * PixelOfOneMinute, which the constructor seeds from a fixed width and hoursGrid_SizeChanged
 * recomputes from ActualWidth. LineAndTextStroke recolours ticks, baseline and labels together,
 * and the Brush constructor applies it after the default build. Label repositioning casts
 * hoursGrid children by index, so that panel must contain only the labels, in creation order.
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
    public partial class TimeLine12h : UserControl, IGalvoRiaTimeLine
    {
        private Line onceLine;

        /// <summary>
        /// Returns the fixed value 2.
        /// </summary>
        public int Scope
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Subtracts 70 pixels from the given width and divides the rest by
        /// Constants.MINUTESOFADAY; the seed 1530 leaves 1460 to divide.
        /// </summary>
        private void PixelOfDayRecalculate(double NewPixelOfHour)
        {
            PixelOfOneMinute = (NewPixelOfHour - 70) / Constants.MINUTESOFADAY;
        }

        private ListBox listSpan = new ListBox();

        internal TimeLine12h()
        {
            // Gives PixelOfOneMinute a value before the first layout pass.
            PixelOfDayRecalculate(1530);
            InitializeComponent();
            for (int i = 0; i < Constants.HOURSOFADAY; i++)
            {
                parentGrid.ColumnDefinitions.Add(new ColumnDefinition());

                //Определяем текст и длину разметки
                string lableOfSpan = string.Empty;
                int heightOfSpan = 25;
                // D2 pads the hour, so column 5 reads "05:00".
                lableOfSpan = string.Format("{0:D2}:00",i);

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
                    // Children.Count equals i at this point. Before layout ActualWidth is zero, so
                    // every label starts at margin zero until hoursGrid_SizeChanged runs.
                    textOfSpan.Margin = new Thickness((hoursGrid.ActualWidth / Constants.HOURSOFADAY) * hoursGrid.Children.Count, 1, 0, 0);
                    hoursGrid.Children.Add(textOfSpan);
                }
            }

            onceLine = new Line();
            onceLine.X1 = 0;
            onceLine.Y1 = 0;
            // 1600 is only the starting length; hoursGrid_SizeChanged sets X2 to the control's
            // width.
            onceLine.X2 = 1600;
            onceLine.Y2 = 0;
            onceLine.Stroke = Brushes.Black;
            onceLine.StrokeThickness = 2;
            onceLine.SetValue(Grid.ColumnSpanProperty, Constants.HOURSOFADAY);
            parentGrid.Children.Add(onceLine);

            listSpan.Height = 20;
            listSpan.VerticalAlignment = VerticalAlignment.Top;
            listSpan.BorderThickness = new Thickness(0);
            // Must follow InitializeComponent, which loads the XAML resources this lookup reads.
            listSpan.Style = (Style)this.Resources["Windows7ListStyle"];
            listSpan.Focusable = false;
            listSpan.Background = Brushes.Transparent;
            ScrollViewer.SetHorizontalScrollBarVisibility(listSpan, ScrollBarVisibility.Hidden);   // выключаем ScrollBar
            ScrollViewer.SetVerticalScrollBarVisibility(listSpan, ScrollBarVisibility.Hidden);      // выключаем ScrollBar
            listSpan.SetValue(Grid.ColumnSpanProperty, Constants.HOURSOFADAY);

            // Added after the ticks and baseline, so it draws above them where they overlap.
            parentGrid.Children.Add(listSpan);
        }

        internal TimeLine12h(Brush LineColor) : this() 
        {
            // Runs after the default constructor, so all ticks, labels and the baseline exist to
            // be recoloured.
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
                    // An exact type match picks up the ticks and the baseline but not the ListBox.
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

        private void hoursGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Label i moves to width / HOURSOFADAY * i; for example, a 1200-wide hoursGrid with 12
            // columns puts label 4 at 400.
            for (int i = 0; i < Constants.HOURSOFADAY; i++)
            {
                ((TextBlock)hoursGrid.Children[i]).Margin = new Thickness((this.hoursGrid.ActualWidth / Constants.HOURSOFADAY) * i, 1, 0, 0);
            }
            onceLine.X2 = this.ActualWidth;
            PixelOfDayRecalculate(this.ActualWidth);
        }

        public ItemCollection Items
        {
            get
            {
                return listSpan.Items;
            }
        }

    }
}
