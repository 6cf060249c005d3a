using System.Collections.Generic;
using SyriBex.Entities.CRM.Interfaces;
using SyriBex.Entities.OUTLOOK.Interfaces;
using SyriBex.Strategies;

namespace SyriBex.Services
{
    /// <summary>
    /// Writes CRM data into the mail client's items.
    /// </summary>
    public interface IHostItemUpdatingService
    {
        /// <summary>
        /// Updates the item that comContainers holds under the item's CRM id, or adds a new one to
        /// folder, and returns it.
        /// </summary>
        TCom SetOutlookItem<TOutlook, TCom>(TOutlook outlookItem, string[] properties, ComparationRulesMap comparationRulesMap,
            string module, Dictionary<string, TCom> comContainers, object folder)
            where TOutlook : IOutlookItem
            where TCom : class;

        /// <summary>
        /// Creates the mail client's copy of a record just saved in the CRM under id, when its type
        /// is synchronised.
        /// </summary>
        void SetOutlookItemFromResult(IObnelioCrmEntity entity, string id);
    }
}
