using System.Collections.Generic;

namespace SyriBex.SynchronizationRanges
{
    /// <summary>
    /// Every item of both sides takes part.
    /// </summary>
    public class FullSynchronizationSetting : AbstractSynchronizationSetting
    {
        public override IEnumerable<T> GetOutlookItems<T>(List<T> items)
        {
            return items;
        }

        public override List<T> GetCrmItems<T>(List<T> items)
        {
            return items;
        }
    }
}
