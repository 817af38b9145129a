/*
 * Builds a day-long ruler with one grid column per hour: each column gets a short vertical tick
 * and an hour label, and a thick horizontal rule and a transparent ListBox strip span every
 * column. The constructor builds all of these visuals in code after InitializeComponent, so
 * parentGrid and hoursGrid from the XAML must already exist. Label offsets and PixelOfOneMinute
 * are recomputed whenever hoursGrid is resized. LineAndTextStroke recolors ticks, rule and labels
 * in one pass, and callers put entries on the ruler through Items.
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
	/// Interaction logic for TimeLine24h.xaml
	/// </summary>
	public partial class TimeLine24h : UserControl, IGalvoRiaTimeLine
	{
        /// <summary>
        /// Fixed value for this control; the sibling rulers return 8, 48 and 720.
        /// </summary>
        public int Scope { get { return 1;} }

        private System.Windows.Shapes.Line onceLine = null;

        /** расчитывает количество пикселей в одной минуте **/
        private void PixelOfDayRecalculate(double NewPixelOfHour)
        {
            // Takes 70 pixels off the width before spreading it over the minutes of a day, so a
            // width of 800 gives 730 / MINUTESOFADAY.
            this.PixelOfOneMinute = (NewPixelOfHour - 70) / Constants.MINUTESOFADAY;
        }

        ListBox listSpan = new ListBox();

        internal TimeLine24h()
        {
            // Gives PixelOfOneMinute a starting value that matches the 800-pixel rule drawn below,
            // before layout has produced a real width.
            PixelOfDayRecalculate(800);

            // Must run before the loop, which adds children to parentGrid and hoursGrid created by
            // the XAML.
            InitializeComponent();

            for (int i = 0; i < Constants.HOURSOFADAY; i++)
            {
                parentGrid.ColumnDefinitions.Add(new ColumnDefinition());

                string hourText = String.Empty;
                int heightLine = 25;

                // Labels read "0h" upward, e.g. "13h" for column 13.
                hourText = i.ToString() + "h";

                Line vertLine = new Line();
                vertLine.X1 = 0;
                vertLine.X2 = 0;
                vertLine.Y1 = 0;
                vertLine.Y2 = heightLine;
                vertLine.Name = String.Format("hour{0}", i);
                vertLine.Stroke = System.Windows.Media.Brushes.Black;
                vertLine.StrokeThickness = 1;
                // Name and Tag both carry the hour index, so a tick can be traced back to its
                // column.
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
                    // hoursGrid's ActualWidth is 0 before the first layout pass, so this margin
                    // starts at 0; hoursGrid_SizeChanged sets the real offset.
                    blockText.Margin = new Thickness(((hoursGrid.ActualWidth / Constants.HOURSOFADAY) * hoursGrid.Children.Count), 1, 0, 0);
                    hoursGrid.Children.Add(blockText);
                }
            }

            // Thick rule across all hour columns; its Stroke is what the LineAndTextStroke getter
            // reports.
            onceLine = new Line();
            onceLine.X1 = 0;
            onceLine.Y1 = 0;
            onceLine.X2 = 800;
            onceLine.Y2 = 0;
            onceLine.Stroke = System.Windows.Media.Brushes.Black;
            onceLine.StrokeThickness = 2;
            onceLine.SetValue(Grid.ColumnSpanProperty, Constants.HOURSOFADAY);
            parentGrid.Children.Add(onceLine);

            // Looked up by key in this control's own Resources; a missing key yields null here.
            listSpan.Style = (Style)Resources["Windows7ListStyle"];

            listSpan.Focusable = false;
            listSpan.Background = System.Windows.Media.Brushes.Transparent;

            listSpan.Height = 20;
            listSpan.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            listSpan.BorderThickness = new Thickness(0);
            listSpan.Background = System.Windows.Media.Brushes.Transparent;
            ScrollViewer.SetHorizontalScrollBarVisibility(listSpan, ScrollBarVisibility.Hidden);
            ScrollViewer.SetVerticalScrollBarVisibility(listSpan, ScrollBarVisibility.Hidden);

            // No Grid.Row is set, so the strip sits in row 0, above the ticks in row 1, across
            // every hour column.
            listSpan.SetValue(Grid.ColumnSpanProperty, Constants.HOURSOFADAY);

            parentGrid.Children.Add(listSpan);
        }

        internal TimeLine24h(System.Windows.Media.Brush LineColor)
            : this()
        {
            // Runs after the parameterless constructor has built every tick and label, so the
            // setter finds them all.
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

                // Only children whose exact type is Line, the ticks and the rule, take the new
                // stroke; the ListBox is skipped.
                for (int i = 0; i < parentGrid.Children.Count; i++)
                {
                    if (parentGrid.Children[i].GetType() == typeof(Line))
                    {
                        ((Line)parentGrid.Children[i]).Stroke = value;
                    }
                }
                #endregion 

                #region Hours under vertical lines color setting

                // The same exact-type test picks out the hour labels in hoursGrid.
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
        /// Places label i at i / HOURSOFADAY of hoursGrid's width, and relies on the first
        /// HOURSOFADAY children of hoursGrid being the labels added in the constructor.
        /// </summary>
        private void hoursGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            for (int i = 0; i < Constants.HOURSOFADAY; i++)
            {
                ((TextBlock)hoursGrid.Children[i]).Margin = new Thickness((hoursGrid.ActualWidth / Constants.HOURSOFADAY) * i, 1, 0, 0);
            }
            // The rule and the minute scale follow the whole control's width, not hoursGrid's.
            onceLine.X2 = this.ActualWidth;
            PixelOfDayRecalculate(this.ActualWidth);
        }

        /// <summary>
        /// Returns the ListBox's live collection, so entries added here appear in the strip.
        /// </summary>
        public ItemCollection Items
        {
            get
            {
                return this.listSpan.Items;
            }
        }

    }
}
