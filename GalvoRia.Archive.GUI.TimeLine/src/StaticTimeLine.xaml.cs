/*
 * Builds a static hour ruler. For each of Constants.HOURSOFADAY columns, the constructor adds a
 * short tick Line to parentGrid and an "{i}h" TextBlock to hoursGrid, then lays one thicker
 * baseline across all columns. hoursGrid_SizeChanged later spreads the labels evenly by width and
 * stretches the baseline, which relies on hoursGrid holding exactly those TextBlocks in creation
 * order. LineAndTextStroke recolours every Line and TextBlock at once, and the Brush constructor
 * applies it right after the default build.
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
    public partial class StaticTimeLine : UserControl
    {
        /// <summary>
        /// Baseline spanning every column; it is also what the LineAndTextStroke getter reads.
        /// </summary>
        private Line onceLine;

        public StaticTimeLine()
        {
            InitializeComponent();
            for (int i = 0; i < Constants.HOURSOFADAY; i++)
            {
                parentGrid.ColumnDefinitions.Add(new ColumnDefinition());

                //Определяем текст и длину разметки
                string lableOfSpan = string.Empty;
                // Ticks here are 5 units tall, and labels read "0h", "1h" and so on.
                int heightOfSpan = 5;
                lableOfSpan = i + "h";

                Line lineOfSpan = new Line();
                lineOfSpan.X1 = 0;
                lineOfSpan.X2 = 0;
                lineOfSpan.Y1 = 0;
                lineOfSpan.Y2 = heightOfSpan;
                lineOfSpan.Name = string.Format("hour{0}", i);
                lineOfSpan.Stroke = Brushes.Black;
                lineOfSpan.StrokeThickness = 1;
                lineOfSpan.Tag = i;
                // Tick and label share column i and row 1, so each label sits beside its tick.
                lineOfSpan.SetValue(Grid.ColumnProperty, i);
                lineOfSpan.SetValue(Grid.RowProperty, 1);
                parentGrid.Children.Add(lineOfSpan);

                if (lableOfSpan != string.Empty)
                {
                    TextBlock textOfSpan = new TextBlock();
                    textOfSpan.Text = lableOfSpan;
                    textOfSpan.FontSize = 9;
                    textOfSpan.SetValue(Grid.RowProperty, 1);
                    textOfSpan.SetValue(Grid.ColumnProperty, i);
                    // hoursGrid.Children.Count equals i here because one label is added per pass.
                    // ActualWidth is zero before the first layout, so every margin starts at zero
                    // until hoursGrid_SizeChanged runs.
                    textOfSpan.Margin = new Thickness((hoursGrid.ActualWidth / Constants.HOURSOFADAY) * hoursGrid.Children.Count, 1, 0, 0);
                    hoursGrid.Children.Add(textOfSpan);
                }
            }

            onceLine = new Line();
            onceLine.X1 = 0;
            onceLine.Y1 = 0;
            // 800 is only the starting length; hoursGrid_SizeChanged replaces it with hoursGrid's
            // width.
            onceLine.X2 = 800;
            onceLine.Y2 = 0;
            onceLine.Stroke = Brushes.Black;
            onceLine.StrokeThickness = 2;
            onceLine.SetValue(Grid.ColumnSpanProperty, Constants.HOURSOFADAY);
            parentGrid.Children.Add(onceLine);
        }

        /// <summary>
        /// Chains to the default constructor so every tick, label and the baseline exist before the
        /// colour is applied.
        /// </summary>
        internal StaticTimeLine(Brush LineColor) : this() 
        {
            LineAndTextStroke = LineColor;
        }

        internal void hoursGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
                // Label i gets a left margin of width / HOURSOFADAY * i; for example, a width of
                // 480 with 12 columns moves label 3 to 120.
                for (int i = 0; i < Constants.HOURSOFADAY; i++)
                {
                    ((TextBlock)hoursGrid.Children[i]).Margin = new Thickness((this.hoursGrid.ActualWidth / Constants.HOURSOFADAY) * i, 1, 0, 0);
                }
                onceLine.X2 = this.hoursGrid.ActualWidth;
         
        }

        internal Brush LineAndTextStroke
        {
            get
            {
                return this.onceLine.Stroke;
            }
            set
            {            
            for (int i = 0; i < this.parentGrid.Children.Count; i++)
            {
                // This is an exact type match, so only Line children get the stroke; the labels
                // live in hoursGrid and are handled below.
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

    }
        
}
