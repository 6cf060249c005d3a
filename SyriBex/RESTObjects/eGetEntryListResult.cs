using System.Collections.Generic;

namespace SyriBex.RESTObjects
{
    /// <summary>
    /// One page of records. next_offset is where the following page starts; relationship_list
    /// holds, per entry, the related records by link name when they were asked for.
    /// </summary>
    public class eGetEntryListResult
    {
        public int result_count { get; set; }
        public int total_count { get; set; }
        public int next_offset { get; set; }
        public eEntryValue[] entry_list { get; set; } = new eEntryValue[0];
        public List<Dictionary<string, eEntryValue[]>> relationship_list { get; set; } = new List<Dictionary<string, eEntryValue[]>>();
    }
}
