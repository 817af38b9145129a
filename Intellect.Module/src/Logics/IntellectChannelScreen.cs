/*
 * Runs an Intellect live channel as one RTP stream at rt_stream: start opens the live URL there,
 * and stop halts that stream's decoder and then closes it.
 */
using Universal.BaseTypes.Common;
using Universal.Common;
using Universal.Common.ChannelScreens;

namespace Intellect.Module.Logics
{
    public class IntellectChannelScreen : BaseChannelScreen
    {
        private readonly IDecoderAdapter _decoder;

        public IntellectChannelScreen(IChannelInfo ci, int chanelIndex, IDecoderAdapter decoder) : base(ci, chanelIndex)
        {
            _decoder = decoder;
        }

        protected override bool LiveStreamStart()
        {
            return CI.RtpStreamStart(LiveStreamInfo.Url, rt_stream);
        }

        protected override bool GetState(out byte state)
        {
            // Always reports state 0 and success.
            state = 0;
            return true;
        }

        protected override void StreamStop()
        {
            _decoder.StopDecoder(rt_stream);
            CI.RtpStreamClose(rt_stream);
        }
    }
}
