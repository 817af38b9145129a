/*
 * One-shot timer that passes a state object to its delegate and can be rescheduled with new state
 * while it is pending. Changes to the timer, State and a version counter all happen under one
 * lock. Each start or reschedule bumps the version. A callback stops the timer afterwards only if
 * no reschedule happened while it ran, so a reschedule made during the callback survives. Stop can
 * optionally invoke the delegate once with the current State.
 */
using Intellect.Common;
using System;
using System.Threading;

namespace Intellect.Client
{    
    class IntervalTimerExtand : IDisposable
    {
        private static int MAX_PERIOD = int.MaxValue - 1;

        private Timer _timer;

        private OnTime _onTime;

        internal delegate void OnTime(object obj);

        public object State { get; private set; }

        private readonly object _syncObject = new object();

        /// <summary>
        /// This counter is bumped by every start or reschedule. TimerCallBack compares it to decide
        /// whether to stop.
        /// </summary>
        private int _version;

        public IntervalTimerExtand(OnTime onTimeDelegate)
        {
            _onTime = onTimeDelegate;
        }

        public bool IsRunning { get; private set; }

        public void Start(int interval, object state)
        {
            lock (_syncObject)
            {
                StartInternal(interval, state);
            }
        }

        private void StartInternal(int interval, object state)
        {
            if (_timer != null)
            {
                throw new Exception("Timer already running");
            }

            State = state;
            _version++;
            _timer = new Timer(TimerCallBack, null, interval, MAX_PERIOD);
            IsRunning = true;
        }

        /// <summary>
        /// When the timer is not running this behaves like Start, so callers can use it whether or
        /// not a timer is pending.
        /// </summary>
        public void ChangeInterval(int interval, object state)
        {
            lock (_syncObject)
            {
                if (IsRunning)
                {
                    State = state;
                    _version++;
                    _timer?.Change(interval, MAX_PERIOD);
                }
                else
                    StartInternal(interval, state);
            }
        }

        /// <summary>
        /// Example: the callback reads version 5. If the delegate then calls ChangeInterval, the
        /// version becomes 6 and the finally block leaves the new schedule running instead of
        /// stopping it.
        /// </summary>
        private void TimerCallBack(object obj)
        {
            int version;
            lock (_syncObject)
            {
                version = _version;
            }

            try
            {
                _onTime?.Invoke(State);
            }
            catch (Exception ex)
            {
                Utils.SendDebugMessage($"{ex.Message}{ex.StackTrace}{ex.InnerException}");
            }
            finally
            {
                lock (_syncObject)
                {
                    if (version == _version)
                        Stop();
                }
            }
        }

        /// <summary>
        /// With withCallback set, the delegate runs after the lock is released and receives the
        /// last State. All exceptions are swallowed, including ones from the delegate.
        /// </summary>
        public void Stop(bool withCallback = false)
        {
            try
            {
                lock (_syncObject)
                {
                    IsRunning = false;// Важно, чтобы это было первым (потоки)

                    if (_timer != null)
                    {
                        var timer = _timer;
                        _timer = null;
                        timer.Dispose();
                    }
                }

                if (withCallback)
                    _onTime?.Invoke(State);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Dispose stops the timer without calling the delegate, then drops the delegate so any
        /// late callback invokes nothing.
        /// </summary>
        public void Dispose()
        {
            Stop();
            _onTime = null;
        }
    }
}
