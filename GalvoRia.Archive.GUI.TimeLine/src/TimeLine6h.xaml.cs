/*
 * Builds a horizontal day ruler in WPF with one parentGrid column per hour. Each column gets a
 * tick in row 1 and an "HH:00" label in hoursGrid. A thick line and a transparent list strip span
 * every column, and callers fill the strip through Items. hoursGrid_SizeChanged spreads the labels
 * over the new width and recomputes PixelOfOneMinute, while LineAndTextStroke recolors lines and
 * labels.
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
    public  partial class TimeLine6h : IGalvoRiaTimeLine
    {
        /// <summary>
        /// Added to parentGrid, so the LineAndTextStroke setter recolors it with the other lines
        /// and the getter returns the last brush set.
        /// </summary>
        private Line onceLine;

        public int Scope
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Still per minute of the day, even though the columns here are hours.
        /// </summary>
        public double PixelOfOneMinute { get; set; }

        private ListBox listSpan=new ListBox();

        private void PixelOfDayRecalculate(double NewPixelOfHour)
        {
            // Divides by MINUTESOFADAY, not HOURSOFADAY: a width of 3130 gives 3060 /
            // MINUTESOFADAY.
            this.PixelOfOneMinute = (NewPixelOfHour - 70) / Constants.MINUTESOFADAY;
        }

        internal TimeLine6h()
        {
            // Needs no XAML element, so it can run before InitializeComponent.
            PixelOfDayRecalculate(3130);
            // Creates parentGrid, hoursGrid and the resources used by the rest of the constructor.
            InitializeComponent();

            for (int i = Constants.ZERO; i < Constants.HOURSOFADAY; i++)
            {
                parentGrid.ColumnDefinitions.Add(new ColumnDefinition());

                string text = string.Empty;
                int height = 25;
                // Always non-empty, so the loop adds exactly one label per hour, in the order
                // hoursGrid_SizeChanged relies on.
                text = string.Format("{0:D2}:00", i);

                Line line = new Line();
                line.X1 = Constants.ZERO;
                line.X2 = Constants.ZERO;
                line.Y1 = Constants.ZERO;
                line.Y2 = height;
                line.Name = string.Format("hour{0}", i);
                line.Stroke = Brushes.Black;
                line.StrokeThickness = Constants.ONE;
                line.Tag = i;

                line.SetValue(Grid.ColumnProperty, i);
                line.SetValue(Grid.RowProperty, Constants.ONE);

                parentGrid.Children.Add(line);

                if (text != string.Empty)
                {

                    TextBlock block = new TextBlock();
                    block.Text = text;
                    block.SetValue(Grid.RowProperty, Constants.ONE);
                    block.SetValue(Grid.ColumnProperty, i);
                    // ActualWidth is still 0 before layout, so each label starts at offset 0 until
                    // the first resize.
                    block.Margin = new Thickness(hoursGrid.ActualWidth / Constants.HOURSOFADAY * hoursGrid.Children.Count, Constants.ONE, Constants.ZERO, Constants.ZERO);

                    hoursGrid.Children.Add(block);
                }

            }

            onceLine = new Line();
            onceLine.X1 = Constants.ZERO;
            onceLine.Y1 = Constants.ZERO;
            // A starting length only; hoursGrid_SizeChanged replaces it with the control's actual
            // width.
            onceLine.X2 = 3200;
            onceLine.Y2 = Constants.ZERO;
            onceLine.Stroke = Brushes.Black;
            onceLine.StrokeThickness = Constants.HEIGHT2;
            onceLine.SetValue(Grid.ColumnSpanProperty, Constants.HOURSOFADAY);

            parentGrid.Children.Add(onceLine);

            listSpan.Height = 20;
            listSpan.VerticalAlignment = VerticalAlignment.Top;
            listSpan.BorderThickness = new Thickness(0);
            // Read after InitializeComponent so the XAML resources are loaded; the style is null
            // when the key is missing or the value is not a Style.
            listSpan.Style=Resources["Windows7ListStyle"] as Style;
             

            listSpan.Focusable = false;
            listSpan.Background=Brushes.Transparent;
            ScrollViewer.SetHorizontalScrollBarVisibility(listSpan, ScrollBarVisibility.Hidden);

            listSpan.SetValue(Grid.ColumnSpanProperty, Constants.HOURSOFADAY);

            parentGrid.Children.Add(listSpan);

          
        }

        /// <summary>
        /// Runs the parameterless constructor first, so every line and label already exists when
        /// the brush is applied.
        /// </summary>
        internal TimeLine6h(Brush LineColor):this()
        {
            LineAndTextStroke = LineColor;
        }

        public Brush LineAndTextStroke{
            get{
                return onceLine.Stroke;
            }
            set
            {
                // Only exact Line instances are recolored; this covers every tick and the spanning
                // line, while the ListBox is left alone.
                for (int i = 0; i < parentGrid.Children.Count; i++)
                {
                    if (parentGrid.Children[i].GetType() == typeof(Line))
                    {
                            ((Line)parentGrid.Children[i]).Stroke = value;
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
        /// Casts hoursGrid.Children[i] to TextBlock for each hour and moves label i to ActualWidth
        /// / HOURSOFADAY × i; with a 2400-pixel hoursGrid, label 6 lands at 14400 / HOURSOFADAY.
        /// </summary>
        private void hoursGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            for (int i = 0; i < Constants.HOURSOFADAY; i++)
            {
                ((TextBlock)hoursGrid.Children[i]).Margin = new Thickness(hoursGrid.ActualWidth / Constants.HOURSOFADAY * i, Constants.ONE, Constants.ZERO, Constants.ZERO);
            }
            // The line end and the per-minute scale follow the control's width, not the width of
            // hoursGrid.
            onceLine.X2 = this.ActualWidth;

            PixelOfDayRecalculate(this.ActualWidth);
        }

        /// <summary>
        /// Read-only access to the strip's items; anything callers add appears in the list spanning
        /// all hour columns.
        /// </summary>
        public ItemCollection Items
        {
            get { return listSpan.Items; }
         
        }

    }
}
