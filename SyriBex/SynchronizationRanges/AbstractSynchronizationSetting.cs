using System.Collections.Generic;

namespace SyriBex.SynchronizationRanges
{
    /// <summary>
    /// Chooses which items of each side take part in a synchronisation.
    /// </summary>
    public abstract class AbstractSynchronizationSetting
    {
        public abstract IEnumerable<T> GetOutlookItems<T>(List<T> items);
        public abstract List<T> GetCrmItems<T>(List<T> items);
    }
}
