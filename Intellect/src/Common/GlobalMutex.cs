using System;
using System.Threading;

namespace Intellect.Common
{
    /// <summary>
    /// A named mutex shared by every process of the machine. ReleaseMutex releases only what
    /// WaitOne took, so it may be called in finally after a timed-out wait.
    /// </summary>
    public class GlobalMutex : IDisposable
    {
        public static readonly string SettingsMutexName = @"Global\IntellectDriverSettings";

        private readonly Mutex _mutex;
        private bool _owned;

        public GlobalMutex(string name)
        {
            _mutex = new Mutex(false, name);
        }

        public bool WaitOne(int timeout = Timeout.Infinite)
        {
            try
            {
                _owned = _mutex.WaitOne(timeout);
            }
            catch (AbandonedMutexException)
            {
                _owned = true;
            }
            return _owned;
        }

        public void ReleaseMutex()
        {
            if (!_owned) return;
            _owned = false;
            _mutex.ReleaseMutex();
        }

        public void Dispose()
        {
            ReleaseMutex();
            _mutex.Dispose();
        }
    }
}
