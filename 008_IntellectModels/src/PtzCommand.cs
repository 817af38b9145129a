namespace IntellectModels
{
    /// <summary>
    /// Implicit values; order must match on both sides.
    /// </summary>
    public enum PtzCommand
    {
        Right,
        Left,
        Up,
        Down,
        LeftUp,
        LeftDown,
        RightUp,
        RightDown,
        ZoomNear,
        ZoomFar,
        Stop
    }
}
