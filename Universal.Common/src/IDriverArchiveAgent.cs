/*
 * Per-driver hooks for archive playback in a render control. They cover start, polyscreen start,
 * multi-reader start and restart, pause and resume, speed changes, stop and window close. An
 * archive channel screen is checked for a connected reader, gets a new stream index and starts a
 * stream. A position is computed from a frame value.
 */
using System;
using Universal.BaseTypes.Common;
using Universal.BaseTypes.Enums;
using Universal.Common.Base;
using Universal.Common.ChannelScreens;
using Universal.Common.Messages.Commands;
using GalvoRia.Archive.ReaderClient;

namespace Universal.Common
{
    public interface IDriverArchiveAgent
    {
        /// <summary>
        /// startTime is passed by ref, so besides returning a position the implementation may
        /// update the caller's start time.
        /// </summary>
        DateTime PositionCompute(IRenderControl render, long dtFrame, DateTime currentPosition, ref DateTime startTime);

        void OnStartArchiveInPolyscreen(IRenderControl render);

        void OnStartArchive(IRenderControl render, DateTime start, bool streamRestart);

        void OnStartingMultyReaders(IRenderControl render, DateTime dtStart, bool sequal);

        void OnRestartPlay(IRenderControl render, int ip);

        void OnPause(IRenderControl render);

        void OnPauseResume(IRenderControl render);

        void OnSetSpeed(IRenderControl render, double speed);

        void OnSlower(IRenderControl render, double speed);

        void OnFaster(IRenderControl render, double speed);

        bool UseTuneMulyReaderOnRun { get; }

        bool CheckArchiveReaderConnected(ArhiveChannelScreen archChs);

        int NewArchiveStreamIndex(ArhiveChannelScreen archChs, int channelInx);

        bool ArchiveStreamStart(ArhiveChannelScreen archChs, int streamInx, int channelInx);

        void OnClosedWindow(IRenderControl render, ICamera camera);

        void OnStopArchive(IRenderControl render);

        void DoStopDecoder(int streamInx, IRenderControl render);
    }
}
