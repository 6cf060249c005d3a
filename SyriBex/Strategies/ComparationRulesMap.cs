using System.Collections.Generic;

namespace SyriBex.Strategies
{
    /// <summary>
    /// A strategy's comparison rules; a pair counts as copies only when every rule holds.
    /// </summary>
    public class ComparationRulesMap : List<IComparationRule>
    {
    }
}
