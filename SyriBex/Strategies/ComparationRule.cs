/*
 * Defines one comparison rule: the field pairs that must all agree for two items to count as
 * copies.
 */
using System.Collections.Generic;
using System.Linq;

namespace SyriBex.Strategies
{
    public class ComparationRule : IComparationRule
    {
        public ComparationRule(params MappingToken[] relationsTokens)
        {
            RelationsTokens = relationsTokens.ToList();
        }

        public List<MappingToken> RelationsTokens { get; private set; }
    }
}
