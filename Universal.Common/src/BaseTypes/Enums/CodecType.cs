namespace Universal.BaseTypes.Enums
{
    /// <summary>
    /// Video codec, handed to the native decoder as a byte; the numbers are the sending side's
    /// CodecType. Auto is no codec code: the decoder finds it from the stream.
    /// </summary>
    public enum CodecType : byte
    {
        NetVideoPicture = 0,
        Jpeg = 1,
        Hikvision = 2,
        Mpeg4 = 3,
        H264 = 4,
        H265 = 5,
        Auto = 255
    }
}
