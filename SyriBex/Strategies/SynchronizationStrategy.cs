using System.Collections.Generic;

namespace SyriBex.Strategies
{
    /// <summary>
    /// How one CRM module is synchronised: its field mapping and the rules that pair records that
    /// carry no common id yet.
    /// </summary>
    public class SynchronizationStrategy
    {
        public string Module { get; set; }
        public List<MappingToken> PropertiesMapping { get; set; } = new List<MappingToken>();
        public ComparationRulesMap ComparationRules { get; set; } = new ComparationRulesMap();
    }
}
