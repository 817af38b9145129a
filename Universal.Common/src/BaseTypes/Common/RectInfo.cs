namespace Universal.BaseTypes.Common
{
    /// <summary>
    /// A window rectangle in screen pixels.
    /// </summary>
    public class RectInfo
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
