/*
 * Numbers the reader's request and reply codes. Open through ReaderPause run from 0 to 28, and
 * Last aliases ReaderPause as the top of that run. Working, AccessDenied and Error take 253 to
 * 255, outside that run.
 */
namespace GalvoRia.Archive.ReaderBase.Enums
{
    public enum ReaderTag
    {
        Open,
        Close,
        Faster,
        Slower,
        StopDownload,
        GetFileSize,
        PrepareForDownload,
        DownloadFrame,
        Play,
        Pause,
        Stop,
        ExtendLease,
        GetStreamNumber,
        StartPlay,
        GetTimeLine,
        Connect,
        GetFillArchInfo,
        GetCurrentDateTime,
        SetSpeed,
        NewGetTimeLine,
        GetFirstDates,
        GetFACount,
        SetAudioIndex,
        GetEventList,
        SetMarker,
        DeleteMarker,
        SelectMarkers,
        SetFreeArchiveAccess,
        ReaderPause,
        Last = ReaderPause,
        Working = 253,
        AccessDenied = 254,
        Error = 255
    }
}
