using System.Collections.Generic;

namespace SyriBex.Strategies
{
    /// <summary>
    /// Fields that must agree for a CRM record and a mail client item without a common id to
    /// count as copies of each other.
    /// </summary>
    public interface IComparationRule
    {
        List<MappingToken> RelationsTokens { get; }
    }
}
