/*
 * Remembers, per module, which drop-down control holds the selected values for each filter
 * parameter and type. On request it turns the controls' current selections into
 * SyncFilterParameter objects; Add registers or re-points entries, and GetFilters reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElveRen.SynchronizationModule;
using SyriBex.Strategies;

namespace ElveRen.Synchronization
{
    public class FiltersMap
    {
        internal class FiltersMapEntry
        {
            public Type Type { get; set; }
            public string Parameter { get; set; }
            public DropDownControl MultiSelect { get; set; }
        }
        public void Add(string module, Type type, string parameter, DropDownControl multiselect)
        {
            if (!_map.ContainsKey(module))
            {
                _map.Add(module, new HashSet<FiltersMapEntry>());
            }
            // An entry is identified by parameter and type together, so registering the same pair
            // again only swaps in the new control and adds no duplicate.
            var entry = _map[module].FirstOrDefault(x => x.Parameter == parameter && x.Type == type);
            if (entry != null)
            {
                entry.MultiSelect = multiselect;
                return;
            }
            var newEntry = new FiltersMapEntry
            {
                MultiSelect = multiselect,
                Type = type,
                Parameter = parameter,
            };
            _map[module].Add(newEntry);
        }
        public List<SyncFilterParameter> GetFilters(string module)
        {
            List<SyncFilterParameter> result = new List<SyncFilterParameter>();
            if (_map.ContainsKey(module))
            {
                var hashmap = _map[module];
                result.AddRange(hashmap.Select(x =>
                {
                    var selected = new List<string>();
                    // The selection is copied inside the control's Invoke, so each call yields a
                    // fresh snapshot of what is selected at that moment.
                    x.MultiSelect.Invoke((Action)(() => { selected.AddRange(x.MultiSelect.SelectedItems); }));

                    return new SyncFilterParameter
                    {
                        Parameter = x.Parameter,
                        Type = x.Type,
                        Values = selected,
                    };
                }));

                return result;
            }

            // An unregistered module yields an empty list rather than null.
            return new List<SyncFilterParameter>();
        }

        /// <summary>
        /// The set compares entries by reference, so duplicates are kept out by the lookup in Add,
        /// not by the HashSet.
        /// </summary>
        private Dictionary<string, HashSet<FiltersMapEntry>> _map = new Dictionary<string, HashSet<FiltersMapEntry>>();
    }
}
