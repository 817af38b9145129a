/*
 * One-shot timer wrapper: Start schedules the delegate once after the given delay. The callback
 * always calls Stop afterwards, which disposes the timer so Start can be called again. Exceptions
 * from the delegate are logged and do not prevent this clean-up.
 */
using Intellect.Common;
using System;
using System.Threading;

namespace Intellect.Client
{
    class IntervalTimer : IDisposable
    {
        /// <summary>
        /// With a period of int.MaxValue - 1 milliseconds, the timer does not repeat before its
        /// callback disposes it.
        /// </summary>
        private static int MAX_PERIOD = int.MaxValue - 1;

        private Timer _timer;

        private OnTime _OnTime;

        internal delegate void OnTime();

        public IntervalTimer(OnTime OnTimeDelegate)
        {
            _OnTime = OnTimeDelegate;
        }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Start throws if a timer already exists. The interval is the due time in milliseconds.
        /// </summary>
        public void Start(int interval)
        {
            if (_timer != null)
            {
                throw new Exception("Timer already running");
            }
            _timer = new Timer(TimerCallBack, null, interval, MAX_PERIOD);
            IsRunning = true;
        }

        /// <summary>
        /// This reschedules only a pending timer; after the timer has fired or been stopped, the
        /// call does nothing.
        /// </summary>
        public void ChangeInterval(int interval)
        {
            _timer?.Change(interval, MAX_PERIOD);
        }

        private void TimerCallBack(object obj)
        {
            try
            {
                _OnTime?.Invoke();
            }
            catch (Exception ex)
            {
                Utils.SendDebugMessage($"{ex.Message}{ex.StackTrace}{ex.InnerException}");
            }
            finally
            {
                Stop();
            }
        }

        public void Stop()
        {
            try
            {
                IsRunning = false;// Важно, чтобы это было первым (потоки)

                if (_timer != null)
                {
                    // The field is cleared before disposing, so a later Start finds no timer and
                    // does not throw.
                    var timer = _timer;
                    _timer = null;
                    timer.Dispose();
                }
            }
            catch (Exception ex)
            {
                Utils.SendDebugMessage($"{ex.Message}{ex.StackTrace}{ex.InnerException}");
            }
        }

        public void Dispose()
        {
            Stop();
            _OnTime = null;
        }
    }
}
