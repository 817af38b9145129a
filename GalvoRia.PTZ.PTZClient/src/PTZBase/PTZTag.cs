namespace GalvoRia.PTZ.PTZBase.Enums
{
    /// <summary>
    /// Requests of the PTZ service (port 4700); a reply echoes the request's tag. The tag travels
    /// in one byte of ControlHeader.
    /// </summary>
    public enum PTZTag : byte
    {
        TAG_PROTOCOL,
        TAG_CLOSE,
        TAG_PTZ_GET_NAME_PROTOCOL,
        TAG_PTZ_GET_PORT_NAMES,
        TAG_PTZ_STOP,
        TAG_PTZ_PAN,
        TAG_PTZ_TILT,
        TAG_PTZ_PAN_TILT,
        TAG_PTZ_ZOOM,
        TAG_PTZ_FOCUS,
        TAG_PTZ_IRIS,
        TAG_PTZ_AUTO_FOCUS,
        TAG_PTZ_AUTO_IRIS,
        TAG_PTZ_SET_PRESET,
        TAG_PTZ_GOTO_PRESET,
        TAG_PTZ_CLEAR_PRESET,
        TAG_PTZ_SCAN,
        TAG_PTZ_SURVEY,
        TAG_PTZ_LIGHT,
        TAG_PTZ_WIPER
    }
}
