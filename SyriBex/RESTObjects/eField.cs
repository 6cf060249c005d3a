using System.Collections.Generic;

namespace SyriBex.RESTObjects
{
    /// <summary>
    /// A module field and, for a drop-down field, its options.
    /// </summary>
    public class eField
    {
        public string name { get; set; }
        public List<string> Options { get; set; } = new List<string>();
    }
}
