/*
 * Delegate signatures for time line callbacks: a user-chosen time, a margin change, a percent
 * value, and loading timeline records for an archive date.
 */
using System;
using GalvoRia.Archive.BaseTypes.Structs;

namespace GalvoRia.Archive.GUI.TimeLine
{
    public delegate void OnUserPercentChangeDelegate(DateTime UserChangedNewTime);
    public delegate void OnMarginChangeDelegate();
    /// <summary>
    /// Because these are out parameters, all four arrays are assigned whenever the call returns
    /// normally, whatever the boolean result.
    /// </summary>
    public delegate bool GetTimeLineDelegate(DateTime ArchiveDate, out TimelineRecord[] allSpanByDay, out TimelineRecord[] allEventLogByDay, out TimelineRecord[] SpanByDay, out TimelineRecord[] EventLogByDay);
    delegate void PercentValueChangedDelegate(double Percent);
}
