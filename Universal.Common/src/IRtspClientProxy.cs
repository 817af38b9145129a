/*
 * Disposable RTSP client proxy. It starts a stream from a URL, optionally at a start time and
 * speed, then pauses, plays, resumes at a time and speed, and stops. It raises events for received
 * frames and connection changes and lists archive intervals.
 */
using System;
using System.Collections.Generic;
using Universal.BaseTypes.Common;

namespace Universal.Common
{
    public interface IRtspClientProxy: IDisposable
    {
        void StreamStart(string url);

        void StreamStart(string url, DateTime startTime, double speed);

        void Pause();

        void Play();

        void Play(DateTime startTime, double speed);

        void StreamStop();

        event EventHandler<FrameInfo> OnFrameReceived;

        event EventHandler<bool> OnConnectedChanged;

        bool IsConnected { get; }

        IEnumerable<ArchiveInterval> GetIntervals();
    }
}
