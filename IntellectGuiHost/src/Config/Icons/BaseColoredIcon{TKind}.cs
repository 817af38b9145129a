/*
 * Links a kind value to the icon's layers. Every icon of one TKind shares a single lazily built
 * index map. UpdateData reads the current Kind through that map to pick the main and accent
 * brushes from the palette, set the source size and load the three path strings. It runs when Kind
 * changes, when a palette brush changes and when the template is applied.
 */
using System;
using System.Windows;

namespace IntellectGuiHost.Config.Icons
{
    public abstract class BaseColoredIcon<TKind> : BaseColoredIcon
    {
        /// <summary>
        /// Being static, this field exists once per closed generic type and is shared by every icon
        /// of that TKind; Lazy delays building the map until the first UpdateData.
        /// </summary>
        private static Lazy<BaseColoredIconIndexMap<TKind>> _indexMap;

        protected BaseColoredIcon(Func<BaseColoredIconIndexMap<TKind>> indexMapFactory)
        {
            // Only the first instance's factory is kept, and factories passed by later instances
            // of the same TKind are ignored.
            if (_indexMap == null)
            {
                // ReSharper disable once InconsistentNaming
                _indexMap = new Lazy<BaseColoredIconIndexMap<TKind>>(indexMapFactory);
            }
        }

        private static void KindPropertyChangedCallback(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((BaseColoredIcon<TKind>)dependencyObject).UpdateData();
        }

        /// <summary>
        /// 图标类型
        /// </summary>
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register("Kind", typeof(TKind), typeof(BaseColoredIcon<TKind>),
                new PropertyMetadata(default(TKind), KindPropertyChangedCallback));

        /// <summary>
        /// 图标类型
        /// </summary>
        public TKind Kind
        {
            get => (TKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        /// <summary>
        /// Needed because a Kind left at its default value never fires the change callback, so
        /// without this call the outputs could keep their initial values.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UpdateData();
        }

        internal override void UpdateData()
        {
            // Maps the palette slot to its input brush; for example, FirstAccent makes MainBrush
            // the current FirstAccentBrush, and a value that matches no case leaves MainBrush
            // unchanged.
            switch (_indexMap.Value.GetMainColor(Kind))
            {
                case BaseColoredIconPalette.Main:
                    MainBrush = MainColorBrush;
                    break;
                case BaseColoredIconPalette.FirstAccent:
                    MainBrush = FirstAccentBrush;
                    break;
                case BaseColoredIconPalette.SecondAccent:
                    MainBrush = SecondAccentBrush;
                    break;
                case BaseColoredIconPalette.ThirdAccent:
                    MainBrush = ThirdAccentBrush;
                    break;
            }

            switch (_indexMap.Value.GetAccentColor(Kind))
            {
                case BaseColoredIconPalette.Main:
                    AccentBrush = MainColorBrush;
                    break;
                case BaseColoredIconPalette.FirstAccent:
                    AccentBrush = FirstAccentBrush;
                    break;
                case BaseColoredIconPalette.SecondAccent:
                    AccentBrush = SecondAccentBrush;
                    break;
                case BaseColoredIconPalette.ThirdAccent:
                    AccentBrush = ThirdAccentBrush;
                    break;
            }

            // The else branch resets the size to 32 by 32 so that a size from a previous Kind does
            // not linger.
            if (_indexMap.Value.TryTakeSourceSize(Kind, out var width, out var height))
            {
                SourceWidth = width;
                SourceHeight = height;
            }
            else
            {
                SourceWidth = SourceHeight = 32.0;
            }

            BackgroundData = _indexMap.Value.GetBackgroundData(Kind);
            MainData = _indexMap.Value.GetMainData(Kind);
            AccentData = _indexMap.Value.GetAccentData(Kind);
        }
    }
}
