/*
 * Keeps a rolling average of the gaps between successive timestamps passed to NextValue. Only gaps
 * that move in the current direction are counted, and until one is stored GetValue returns 200 ms
 * in ticks. A lock guards the buffer so values can be fed and read on different threads, and a
 * change of direction clears all history.
 */
using System;
using NetVideo.Archive;
using Universal.Common;

namespace Domination.Module.Logics
{
    internal class CAverage
    {
        private long _value;
        private readonly long[] _values;
        private int _index;
        private int _count;
        private readonly object _lockObj = new object();
        private bool _forwarDir = true;

        public CAverage(int size)
        {
            _values = new long[size];
            Reset();
        }

        public void Reset()
        {
            lock (_lockObj)
            {
                _count = 0;
                _value = 0L;
                _index = 0;

                Array.Clear(_values, 0, _values.Length);
            }
        }

        public void NextValue(long value, bool forwardDirection)
        {
            if (forwardDirection != _forwarDir)
            {
                Reset();
                _forwarDir = forwardDirection;
            }
            lock (_lockObj)
            {
                // The first value after a reset only seeds _value, and a zero or negative previous
                // value never yields a gap. For example, ticks 1000 then 1400 store one gap of
                // 400.
                if (_value > 0)
                {
                    if (_forwarDir && value >= _value 
                        || !_forwarDir && value <= _value)
                    {
                        var val = Math.Abs(value - _value);
                        _values[_index] = val;
                        _index = (_index + 1) % _values.Length;
                        // _index wraps while _count stops at the buffer size, so once the buffer
                        // is full the oldest gap is overwritten and GetValue averages the whole
                        // buffer.
                        if (_count < _values.Length)
                            ++_count;
                    }
                }
                _value = value;
            }
        }

        public long GetValue()
        {
            double sum = 0;
            long res = (long)TimeSpan.FromMilliseconds(200).Ticks;
            lock (_lockObj)
            {
                if (_count <= 0)
                    return res;
                for (int i = 0; i < _count; i++)
                    sum += _values[i];
                res = (long)(sum / _count);
                return res;
            }
        }

        public double ValueToMs => TimeSpan.FromTicks(GetValue()).TotalMilliseconds;
    }
}
