/*
 * Holds the colour and shape state of a layered icon control as WPF dependency properties, split
 * into inputs and outputs. Five writable brush properties form the palette a user sets, and
 * changing any of them runs the subclass's UpdateData. That method writes the read-only outputs:
 * the brushes actually used for the main and accent layers, the path strings for the background,
 * main and accent layers, and the source width and height. Templates can read and bind to the
 * outputs, but only this class and its subclasses can set them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IntellectGuiHost.Config.Icons
{
    public abstract class BaseColoredIcon : ContentControl
    {
        protected BaseColoredIcon()
        {
        }

        /// <summary>
        /// Recomputes the output properties from the current inputs and is called after any palette
        /// brush changes. Because it is internal and abstract, it can only be overridden inside
        /// this assembly, as BaseColoredIcon&lt;TKind&gt; does.
        /// </summary>
        internal abstract void UpdateData();

        /// <summary>
        /// All five palette brush registrations share this handler, so a change to any one of them
        /// triggers a full recompute rather than a targeted update.
        /// </summary>
        private static void PropertyChangedCallback(
            DependencyObject dependencyObject, 
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as BaseColoredIcon)?.UpdateData();
        }

        #region 画笔相关

        /// <summary>
        /// Palette inputs start Transparent, so a layer mapped to a palette slot that was never set
        /// gets a Transparent brush.
        /// </summary>
        public static readonly DependencyProperty BackgroundBrushProperty =
            DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(BaseColoredIcon),
                new PropertyMetadata(Brushes.Transparent, PropertyChangedCallback));

        public Brush BackgroundBrush
        {
            get => (Brush)GetValue(BackgroundBrushProperty);
            set => SetValue(BackgroundBrushProperty, value);
        }

        public static readonly DependencyProperty MainColorBrushProperty =
            DependencyProperty.Register("MainColorBrush", typeof(Brush), typeof(BaseColoredIcon),
                new PropertyMetadata(Brushes.Transparent, PropertyChangedCallback));

        public Brush MainColorBrush
        {
            get => (Brush)GetValue(MainColorBrushProperty);
            set => SetValue(MainColorBrushProperty, value);
        }

        public static readonly DependencyProperty FirstAccentBrushProperty =
            DependencyProperty.Register("FirstAccentBrush", typeof(Brush), typeof(BaseColoredIcon),
                new PropertyMetadata(Brushes.Transparent, PropertyChangedCallback));

        public Brush FirstAccentBrush
        {
            get => (Brush)GetValue(FirstAccentBrushProperty);
            set => SetValue(FirstAccentBrushProperty, value);
        }

        public static readonly DependencyProperty SecondAccentBrushProperty =
            DependencyProperty.Register("SecondAccentBrush", typeof(Brush), typeof(BaseColoredIcon),
                new PropertyMetadata(Brushes.Transparent, PropertyChangedCallback));

        public Brush SecondAccentBrush
        {
            get => (Brush)GetValue(SecondAccentBrushProperty);
            set => SetValue(SecondAccentBrushProperty, value);
        }

        public static readonly DependencyProperty ThirdAccentBrushProperty =
            DependencyProperty.Register("ThirdAccentBrush", typeof(Brush), typeof(BaseColoredIcon),
                new PropertyMetadata(Brushes.Transparent, PropertyChangedCallback));

        public Brush ThirdAccentBrush
        {
            get => (Brush)GetValue(ThirdAccentBrushProperty);
            set => SetValue(ThirdAccentBrushProperty, value);
        }

        /// <summary>
        /// Output brush for the main layer, chosen from the palette by UpdateData. The key is
        /// private and the setter protected, so outside code can read and bind to MainBrush but
        /// cannot write it. Gray stays only until UpdateData assigns a palette brush.
        /// </summary>
        private static readonly DependencyPropertyKey MainBrushPropertyKey =
            DependencyProperty.RegisterReadOnly("MainBrush", typeof(Brush), typeof(BaseColoredIcon),
                new PropertyMetadata(Brushes.Gray));

        public static readonly DependencyProperty MainBrushProperty =
            MainBrushPropertyKey.DependencyProperty;

        public Brush MainBrush
        {
            get => (Brush)GetValue(MainBrushProperty);
            protected set => SetValue(MainBrushPropertyKey, value);
        }

        /// <summary>
        /// Output brush for the accent layer, protected the same way; SeaGreen stays until
        /// UpdateData assigns a palette brush.
        /// </summary>
        private static readonly DependencyPropertyKey AccentBrushPropertyKey =
            DependencyProperty.RegisterReadOnly("AccentBrush", typeof(Brush), typeof(BaseColoredIcon),
                new PropertyMetadata(Brushes.SeaGreen));

        public static readonly DependencyProperty AccentBrushProperty =
            AccentBrushPropertyKey.DependencyProperty;

        public Brush AccentBrush
        {
            get => (Brush)GetValue(AccentBrushProperty);
            protected set => SetValue(AccentBrushPropertyKey, value);
        }

        #endregion

        #region 图形数据

        /// <summary>
        /// Path string for the background layer, filled from the index map by UpdateData and empty
        /// until then; the main and accent data below follow the same pattern.
        /// </summary>
        private static readonly DependencyPropertyKey BackgroundDataPropertyKey =
            DependencyProperty.RegisterReadOnly("BackgroundData", typeof(string), typeof(BaseColoredIcon),
                new PropertyMetadata(""));

        public static readonly DependencyProperty BackgroundDataProperty =
            BackgroundDataPropertyKey.DependencyProperty;

        [TypeConverter(typeof(GeometryConverter))]
        public string BackgroundData
        {
            get => (string)GetValue(BackgroundDataProperty);
            protected set => SetValue(BackgroundDataPropertyKey, value);
        }

        private static readonly DependencyPropertyKey MainDataPropertyKey =
            DependencyProperty.RegisterReadOnly("MainData", typeof(string), typeof(BaseColoredIcon),
                new PropertyMetadata(""));

        public static readonly DependencyProperty MainDataProperty =
            MainDataPropertyKey.DependencyProperty;

        [TypeConverter(typeof(GeometryConverter))]
        public string MainData
        {
            get => (string)GetValue(MainDataProperty);
            protected set => SetValue(MainDataPropertyKey, value);
        }

        private static readonly DependencyPropertyKey AccentDataPropertyKey =
            DependencyProperty.RegisterReadOnly("AccentData", typeof(string), typeof(BaseColoredIcon),
                new PropertyMetadata(""));

        public static readonly DependencyProperty AccentDataProperty =
            AccentDataPropertyKey.DependencyProperty;

        [TypeConverter(typeof(GeometryConverter))]
        public string AccentData
        {
            get => (string)GetValue(AccentDataProperty);
            protected set => SetValue(AccentDataPropertyKey, value);
        }

        /// <summary>
        /// Size of the coordinate space the layer data was drawn in. UpdateData takes it from the
        /// index map, or resets both values to 32 when the map reports none, which matches these
        /// defaults.
        /// </summary>
        private static readonly DependencyPropertyKey SourceWidthPropertyKey =
            DependencyProperty.RegisterReadOnly("SourceWidth", typeof(double), typeof(BaseColoredIcon),
                new PropertyMetadata(32.0));

        public static readonly DependencyProperty SourceWidthProperty =
            SourceWidthPropertyKey.DependencyProperty;

        public double SourceWidth
        {
            get => (double)GetValue(SourceWidthProperty);
            protected set => SetValue(SourceWidthPropertyKey, value);
        }
        private static readonly DependencyPropertyKey SourceHeightPropertyKey =
            DependencyProperty.RegisterReadOnly("SourceHeight", typeof(double), typeof(BaseColoredIcon),
                new PropertyMetadata(32.0));

        public static readonly DependencyProperty SourceHeightProperty =
            SourceHeightPropertyKey.DependencyProperty;

        public double SourceHeight
        {
            get => (double)GetValue(SourceHeightProperty);
            protected set => SetValue(SourceHeightPropertyKey, value);
        }
        #endregion
    }
}
