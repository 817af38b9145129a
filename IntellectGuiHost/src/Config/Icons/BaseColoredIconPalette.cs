namespace IntellectGuiHost.Config.Icons
{
    /// <summary>
    /// Palette slot a layer of a colored icon is painted with.
    /// </summary>
    public enum BaseColoredIconPalette
    {
        Main,
        FirstAccent,
        SecondAccent,
        ThirdAccent
    }
}
