/*
 * Passes decoder calls straight to the native avc_dec functions and converts the interface's types
 * to the ones they take: the stream index to uint for stopping, the codec to a byte and the
 * key-frame flag to 1 or 0.
 */
using Universal.BaseTypes.Enums;
using Universal.Common;
using GalvoRia.BaseClient;
using Base = Universal.Common.Base;

namespace UniversalClient.Implements
{
    /// <summary>
    /// Integer codes for the two named surface formats.
    /// </summary>
    static class VideoSurfaceFormat
    {
        internal static readonly int Nv12 = 0;
        internal static readonly int Yv12 = 1;
    }

    public class DecoderAdapter : IDecoderAdapter
    {
        public void StopDecoder(int streamInx)
        {
            Base.avc_dec.StopDecoder((uint)streamInx);
        }

        public int Writeframe(int streamInx, byte[] frame, int offset, int frameLength, bool isKey)
	    {
            // The second argument is fixed at 0; the buffer goes along with its offset and length.
            return Base.avc_dec.write_frame_with_offset(streamInx, 0, frame, offset, frameLength, isKey ? 1 : 0);
        }

        public bool OpenDecoderStream(int streamInx, CodecType codec, bool isInvertedColors)
        {
            return Base.avc_dec.open_domination_stream(streamInx, (byte)codec, isInvertedColors);
        }

        public void CloseDecoderStream(int streamInx)
        {
            Base.avc_dec.close_domination_stream(streamInx);
        }

        /// <summary>
        /// decoderInx is passed by ref, so the native side may write a value back into the caller's
        /// variable.
        /// </summary>
        public bool RunDecoder(ref int decoderInx, bool getVideo, bool getAudio, bool archiveView, string OSDLine0, bool OSDLine1Enable)
        {
            return Base.avc_dec.RunDecoder(ref decoderInx, getVideo, getAudio, archiveView, OSDLine0, OSDLine1Enable);
        }
    }
}
