/*
 * Defines the per-kind lookup a colored icon reads from. For each kind value it gives the palette
 * slot that colors the main layer and the one that colors the accent layer, and the path strings
 * for the three layers. It can also report the source size. Dummy supplies an implementation that
 * draws nothing.
 */
namespace IntellectGuiHost.Config.Icons
{
    /// <summary>用于获取图标图形数据数据显示参数的索引图基类</summary>
    /// <typeparam name="TKind">图标类型</typeparam>
    public abstract class BaseColoredIconIndexMap<TKind>
    {
        /// <summary>
        /// There is one Dummy per closed TKind. It maps both layers to the Main slot, returns empty
        /// path strings and inherits the answer that no size is known.
        /// </summary>
        public static BaseColoredIconIndexMap<TKind> Dummy = new DummyImpl();

        /// <summary>拿到主颜色</summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        public abstract BaseColoredIconPalette GetMainColor(TKind kind);
        /// <summary>拿到强调色</summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        public abstract BaseColoredIconPalette GetAccentColor(TKind kind);
        /// <summary>拿到背景层的图形数据</summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        public abstract string GetBackgroundData(TKind kind);
        /// <summary>拿到主颜色层的图形数据</summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        public abstract string GetMainData(TKind kind);
        /// <summary>拿到强调色层的图形数据</summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        public abstract string GetAccentData(TKind kind);
        /// <summary>
        /// 拿到源图形的宽高
        /// </summary>
        public virtual bool TryTakeSourceSize(TKind kind, out double width, out double height)
        {
            // The default reports that no size is known. BaseColoredIcon<TKind>.UpdateData then
            // ignores these zeros and uses 32 by 32.
            width = height = 0.0;
            return false;
        }

        #region Dummy实现

        class DummyImpl : BaseColoredIconIndexMap<TKind>
        {
            public override BaseColoredIconPalette GetMainColor(TKind kind) => BaseColoredIconPalette.Main;
            public override BaseColoredIconPalette GetAccentColor(TKind kind) => BaseColoredIconPalette.Main;
            public override string GetBackgroundData(TKind kind) => string.Empty;
            public override string GetMainData(TKind kind) => string.Empty;
            public override string GetAccentData(TKind kind) => string.Empty;
        }

        #endregion
    }
}
