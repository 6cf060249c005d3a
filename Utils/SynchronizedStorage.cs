/*
 * Holds items keyed by string id, and every read and write goes through one CallingSynchronizer
 * created with argument 1, so all threads share a single dictionary. Add ignores an id that is
 * already present instead of replacing its item. PopItemOrNull takes whichever entry the
 * enumeration yields first. Removal works either by id or by value equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
    public class SynchronizedStorage<T> where T : class
    {
        private Dictionary<string, T> _namedCollection;

        private readonly CallingSynchronizer _synchronizer;

        public SynchronizedStorage()
        {
            _namedCollection = new Dictionary<string, T>();

            _synchronizer = new CallingSynchronizer(1);
        }

        public T PopItemOrNull()
        {
            T item = null;

            _synchronizer.Synchronize(delegate ()
            {
                if (_namedCollection.Any())
                {
                    // Dictionary enumeration order is unspecified, so the first key here is not
                    // necessarily the oldest one added.
                    var firstItemName = _namedCollection.Keys.FirstOrDefault();

                    if (firstItemName != null)
                    {
                        item = _namedCollection[firstItemName];
                        _namedCollection.Remove(firstItemName);
                    }
                }
            });
            return item;
        }

        public void Reset()
        {
            // This has the same effect as Clear; it just passes the method group directly.
            _synchronizer.Synchronize(_namedCollection.Clear);
        }

        public void Add(string id, T item)
        {
            _synchronizer.Synchronize(delegate ()
            {
                // When the id already exists, the stored item stays and the new item is dropped.
                if (!_namedCollection.ContainsKey(id))
                {
                    _namedCollection.Add(id, item);
                }
            });
        }

        public T Remove(string id)
        {
            return _synchronizer.Synchronize(delegate ()
            {
                if (_namedCollection.ContainsKey(id))
                {
                    var removedItem = _namedCollection[id];
                    _namedCollection.Remove(id);
                    return removedItem;
                }
                return null;
            });
        }

        public T Remove(T item)
        {
            return _synchronizer.Synchronize(delegate ()
            {
                // Every entry whose value Equals item is removed, not only the first one. The same
                // item is returned whether or not anything matched.
                var matchingEntries = from x in _namedCollection
                                        where x.Value.Equals(item)
                                        select x;

                // ToList collects the matches first, because removing entries while enumerating
                // the dictionary would throw.
                foreach (var entry in matchingEntries.ToList())
                {
                    _namedCollection.Remove(entry.Key);
                }

                return item;
            });
        }

        public bool Contains(string id)
        {
            return _synchronizer.Synchronize(() => _namedCollection.ContainsKey(id));
        }

        public bool IsEmpty()
        {
            return _synchronizer.Synchronize(() => _namedCollection.Any() == false);
        }

        public void Clear()
        {
            _synchronizer.Synchronize(() => _namedCollection.Clear());
        }
    }
}
