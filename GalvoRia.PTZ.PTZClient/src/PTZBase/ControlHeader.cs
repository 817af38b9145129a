namespace GalvoRia.PTZ.PTZBase.Structs
{
    /// <summary>
    /// 8-byte header of the PTZ service: the tag, the protocol the server chose, the device
    /// address, a filler byte, then the payload size.
    /// </summary>
    public struct ControlHeader
    {
        public byte tag;
        public byte protocol;
        public byte address;
        public byte filler;
        public int size;
    }
}
