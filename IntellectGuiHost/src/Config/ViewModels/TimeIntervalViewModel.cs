/*
 * Wraps a TimeInterval for display, exposing its Info text and the interval itself, and delegates
 * ordering to the interval's CompareTo, passing the argument through unchanged.
 */
using System;
using IntellectGuiHost.Config.Models;

namespace IntellectGuiHost.Config.ViewModels
{
    public class TimeIntervalViewModel : BaseViewModel, IComparable
    {
        TimeInterval _model;

        public TimeIntervalViewModel(TimeInterval model)
        {
            _model = model;
        }

        public string Info
        {
            get { return _model.Info; }
        }

        public TimeInterval Interval
        {
            get { return _model; }
        }

        public int CompareTo(object obj)
        {
            return _model.CompareTo(obj);
        }
    }
}
