namespace Universal.BaseTypes.Enums
{
    /// <summary>
    /// PTZ moves, sent as "PtzControl"; the numbers are the sending side's PtzCommand (Right,
    /// Left, Up, Down, LeftUp, LeftDown, RightUp, RightDown, ZoomNear, ZoomFar, Stop).
    /// </summary>
    public enum PtzCommand
    {
        TurnRight = 0,
        TurnLeft = 1,
        TurnUp = 2,
        TurnDown = 3,
        TurnLeftUp = 4,
        TurnLeftDown = 5,
        TurnRightUp = 6,
        TurnRightDown = 7,
        NarrowAngle = 8,
        WidenAngle = 9,
        Stop = 10
    }
}
