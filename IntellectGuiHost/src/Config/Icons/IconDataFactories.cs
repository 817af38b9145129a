using IntellectModels;

namespace IntellectGuiHost.Config.Icons
{
    /// <summary>
    /// Kinds of ActionIcon; the repo holds no action shapes and nothing names a kind yet.
    /// </summary>
    public enum ActionIconKind
    {
        None
    }

    /// <summary>
    /// Placeholder shapes: the icons' real path data is not in the repo, so every kind draws the
    /// same plain frame (main slot) with a square in it (first accent slot).
    /// </summary>
    public class PlaceholderIconIndexMap<TKind> : BaseColoredIconIndexMap<TKind>
    {
        public override BaseColoredIconPalette GetMainColor(TKind kind) => BaseColoredIconPalette.Main;
        public override BaseColoredIconPalette GetAccentColor(TKind kind) => BaseColoredIconPalette.FirstAccent;
        public override string GetBackgroundData(TKind kind) => "M0,0 H32 V32 H0 Z";
        public override string GetMainData(TKind kind) => "M2,2 H30 V30 H2 Z M4,4 V28 H28 V4 Z";
        public override string GetAccentData(TKind kind) => "M10,10 H22 V22 H10 Z";
    }

    public class ActionIconDataFactory : PlaceholderIconIndexMap<ActionIconKind>
    {
    }

    public class DevTypeIconDataFactory : PlaceholderIconIndexMap<DevType>
    {
    }
}
