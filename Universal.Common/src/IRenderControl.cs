/*
 * Contract of the control that renders channel video. It is tuned to a channel for live or archive
 * view and holds the archive agent, playback speed and direction. It marks frame indexes as
 * available or not and maps a frame index back to its channel screen.
 */
using System;
using System.Windows;

namespace Universal.Common
{
    public interface IRenderControl
    {
        bool Proportional { set; }
        uint WindowInx { get; set; }
        ChannelScreens.ArhiveChannelScreen ArchChannel { get; }
        IClientContext ClientContext { get; }

        IDriverArchiveAgent ArchiveAgent { get; set; }
        bool IsArchiveTabExpanded { get; }
        FrameworkElement Parent { get; }

        bool Backward { get; set; }

        double Speed { get; }

        /// <summary>
        /// archiveStreamStartInfo is optional and defaults to null, so live tuning can omit it.
        /// </summary>
        void TuneByChannel(bool isArchiveView, bool proportional, ChannelScreens.BaseChannelScreen channel, BaseTypes.Common.StreamInfo archiveStreamStartInfo = null);

        void Pause();

        void StopVideo();

        void SetFrameNotAvailable(int mFrameInx);

        bool NeedMainStream(int mRender);

        DateTime DtInfo { get; }

        bool SetFrameAvailable(int pairValue);

        void Dispose();

        ChannelScreens.BaseChannelScreen GetChannelScreenByFrameInx(int i);
    }

}
