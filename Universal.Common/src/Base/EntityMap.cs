/*
 * Wraps a dictionary so that every member except Count reads or writes under a lock on that
 * dictionary, letting several threads share one map. Keys and values come back as copies taken
 * under the lock. Adding an existing key overwrites its value.
 */
using System.Collections.Generic;
using System.Linq;


namespace Universal.Common.Base
{
    public class EntityMap<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _entities = new Dictionary<TKey, TValue>();

        public bool ContainsKey(TKey key)
        {
            lock (_entities)
            {
                return _entities.ContainsKey(key);
            }
        }

        public int Count => _entities.Count;

        public IEnumerable<TValue> GetValues()
        {
            lock (_entities)
            {
                // ToList copies inside the lock, so callers can enumerate the result while other
                // threads change the map.
                return _entities.Values.ToList();
            }
        }

        public IEnumerable<TKey> GetKeys()
        {
            lock (_entities)
            {
                return _entities.Keys.ToList();
            }
        }

        public void AddEntity(TKey key, TValue value)
        {
            lock (_entities)
            {
                // Adds or replaces: a second AddEntity with the same key keeps only the newer
                // value.
                if (!_entities.ContainsKey(key))
                {
                    _entities.Add(key, value);
                }
                else
                {
                    _entities[key] = value;
                }
            }
        }

        public TValue GetEntity(TKey key)
        {
            lock (_entities)
            {
                // A missing key yields default(TValue), null for reference types; use TryGetEntity
                // when a stored default must be told apart from absence.
                return _entities.TryGetValue(key, out TValue _value) ? _value : (default);
            }
        }

        public bool TryGetEntity(TKey key, out TValue value)
        {
            lock (_entities)
            {
                return _entities.TryGetValue(key, out value);
            }
        }

        public bool Remove(TKey key)
        {
            lock (_entities)
            {
                // Returns true both when the key was removed and when it was absent, so the result
                // does not show whether anything changed.
                return !_entities.ContainsKey(key) || _entities.Remove(key);
            }
        }

        public void Clear()
        {
            lock (_entities)
            {
                _entities.Clear();
            }
        }
    }
}
