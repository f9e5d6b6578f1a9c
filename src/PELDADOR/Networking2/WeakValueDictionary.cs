/*
 * A dictionary whose values are held by weak references, so an entry does not keep its value
 * alive. An entry whose value has been garbage-collected is dropped the next time it is looked
 * at: by ContainsKey or the indexer for its key, or by Count, Keys or Values for all entries.
 * Each dropped entry raises OnWeakRemoval with its key, after it has been removed. Keys and
 * Values are copies, so handlers and callers may change the dictionary while walking them.
 */
using System;
using System.Collections.Generic;

namespace PELDADOR.Networking2
{
    public class WeakValueDictionary<TKey, TValue> where TValue : class
    {
        private readonly Dictionary<TKey, WeakReference<TValue>> _entries = new Dictionary<TKey, WeakReference<TValue>>();

        public event Action<TKey> OnWeakRemoval;

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (!TryGetAlive(key, out value))
                {
                    throw new KeyNotFoundException("No live value for key " + key);
                }
                return value;
            }
            set
            {
                _entries[key] = new WeakReference<TValue>(value);
            }
        }

        public int Count
        {
            get
            {
                Sweep();
                return _entries.Count;
            }
        }

        public IEnumerable<TKey> Keys
        {
            get
            {
                Sweep();
                return new List<TKey>(_entries.Keys);
            }
        }

        public IEnumerable<TValue> Values
        {
            get
            {
                var values = new List<TValue>(_entries.Count);
                var collected = new List<TKey>();
                foreach (var entry in _entries)
                {
                    var value = entry.Value.Target;
                    if (value == null)
                    {
                        collected.Add(entry.Key);
                    }
                    else
                    {
                        values.Add(value);
                    }
                }
                DropCollected(collected);
                return values;
            }
        }

        public bool ContainsKey(TKey key)
        {
            TValue value;
            return TryGetAlive(key, out value);
        }

        public bool Remove(TKey key)
        {
            return _entries.Remove(key);
        }

        private bool TryGetAlive(TKey key, out TValue value)
        {
            value = null;
            WeakReference<TValue> reference;
            if (!_entries.TryGetValue(key, out reference))
            {
                return false;
            }
            value = reference.Target;
            if (value != null)
            {
                return true;
            }
            DropCollected(new List<TKey> { key });
            return false;
        }

        private void Sweep()
        {
            var collected = new List<TKey>();
            foreach (var entry in _entries)
            {
                if (!entry.Value.IsAlive)
                {
                    collected.Add(entry.Key);
                }
            }
            DropCollected(collected);
        }

        private void DropCollected(List<TKey> keys)
        {
            foreach (var key in keys)
            {
                _entries.Remove(key);
            }
            if (OnWeakRemoval != null)
            {
                foreach (var key in keys)
                {
                    OnWeakRemoval(key);
                }
            }
        }
    }
}
