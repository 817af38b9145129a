/*
 * Pan, tilt and zoom commands with values 0 to 10, plus two alias sets that reuse those values.
 */
namespace IntellectModels
{
    public enum PtzCommand
    {
        /// <summary>
        /// Converting a value to its name may yield any alias that shares it, so code that matches
        /// by name must expect several spellings.
        /// </summary>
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
        Stop,
        // The driver's names (by the server command each one sends) and the PTZ window's names.
        PTZ_FAR = Right,
        PTZ_LEFT = Left,
        PTZ_UP = Up,
        PTZ_NEAR = Down,
        PTZ_LEFT_FAR = LeftUp,
        PTZ_LEFT_NEAR = LeftDown,
        PTZ_RIGHT_FAR = RightUp,
        PTZ_RIGHT_NEAR = RightDown,
        PTZ_ZOOM_WIDE = ZoomNear,
        PTZ_ZOOM_NARROW = ZoomFar,
        PTZ_STOP_ALL = Stop,
        PelcocMoveRight = Right,
        PelcocMoveLeft = Left,
        PelcocMoveUp = Up,
        PelcocMoveDown = Down,
        PelcocMoveUpLeft = LeftUp,
        PelcocMoveDownLeft = LeftDown,
        PelcocMoveUpRight = RightUp,
        PelcocMoveDownRight = RightDown,
        PelcocZoomTele = ZoomNear,
        PelcocZoomWide = ZoomFar,
        PelcocStopMove = Stop
    }
}
