/*
 * Controls decoders addressed by stream index: open and close a stream for a codec, write frames
 * flagged as key or not, run and stop.
 */
using Universal.BaseTypes.Enums;

namespace Universal.Common
{
    public interface IDecoderAdapter
    {
        void StopDecoder(int streamInx);
        int Writeframe(int streamInx, byte[] frame, int offset, int frameLength, bool isKey);
        bool OpenDecoderStream(int streamInx, CodecType codec, bool isInvertedColors);
        void CloseDecoderStream(int streamInx);
        /// <summary>
        /// decoderInx is passed by ref, so the implementation can hand a decoder index back through
        /// it.
        /// </summary>
        bool RunDecoder(ref int decoderInx, bool getVideo, bool getAudio, bool archiveView, string OSDLine0,
            bool OSDLine1Enable);
    }
}
