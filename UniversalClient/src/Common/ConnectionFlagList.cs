using System.Collections.Generic;

namespace UniversalClient.Common
{
    /// <summary>
    /// One flag per recorder IP: the connect that takes it runs, others for that IP meanwhile don't.
    /// </summary>
    public class ConnectionFlagList
    {
        private readonly HashSet<string> _taken = new HashSet<string>();

        public bool TryTakeFlag(string ip)
        {
            lock (_taken)
                return _taken.Add(ip);
        }

        public void FreeFlag(string ip)
        {
            lock (_taken)
                _taken.Remove(ip);
        }
    }
}
