using System.Collections.Generic;
using System.Linq;


namespace Universal.Common.Base
{
    /// <summary>
    /// Dictionary wrapper that locks on the inner dictionary for each operation; no single call
    /// holds the lock across several operations.
    /// </summary>
    public class EntityMap<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _devices = new Dictionary<TKey, TValue>();

        public bool ContainsKey(TKey key)
        {
            lock (_devices)
            {
                return _devices.ContainsKey(key);
            }
        }

        /// <summary>
        /// Read without the lock, unlike every other member.
        /// </summary>
        public int Count => _devices.Count;

        public IEnumerable<TValue> GetValues()
        {
            lock (_devices)
            {
                // Returns a copy so the caller can enumerate while other threads change the map.
                return _devices.Values.ToList();
            }
        }

        public IEnumerable<TKey> GetKeys()
        {
            lock (_devices)
            {
                return _devices.Keys.ToList();
            }
        }

        /// <summary>
        /// Adds the entry or overwrites an existing value for the key.
        /// </summary>
        public void AddEntity(TKey key, TValue value)
        {
            lock (_devices)
            {
                if (!_devices.ContainsKey(key))
                {
                    _devices.Add(key, value);
                }
                else
                {
                    _devices[key] = value;
                }
            }
        }

        public TValue GetEntity(TKey key)
        {
            lock (_devices)
            {
                // Returns default(TValue) for a missing key, so null cannot be told apart from a
                // stored null.
                return _devices.TryGetValue(key, out TValue _value) ? _value : (default);
            }
        }

        public bool TryGetEntity(TKey key, out TValue value)
        {
            lock (_devices)
            {
                return _devices.TryGetValue(key, out value);
            }
        }

        public bool Remove(TKey key)
        {
            lock (_devices)
            {
                // Returns true even when the key was not present.
                return !_devices.ContainsKey(key) || _devices.Remove(key);
            }
        }

        public void Clear()
        {
            lock (_devices)
            {
                _devices.Clear();
            }
        }
    }
}
