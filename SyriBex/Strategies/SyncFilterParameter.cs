using System;
using System.Collections.Generic;

namespace SyriBex.Strategies
{
    /// <summary>
    /// Limits the CRM records of Type to those whose Parameter field holds one of Values.
    /// </summary>
    public class SyncFilterParameter
    {
        public string Parameter { get; set; }
        public Type Type { get; set; }
        public List<string> Values { get; set; } = new List<string>();
    }
}
