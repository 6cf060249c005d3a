/*
 * Merge takes both sides' items, the module's mapping strategy, a setting that chooses which items
 * take part, and the record filters. It writes into the mail client through updatingService and
 * reports progress through ProgressEventHandler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using SyriBex.Entities.CRM.Interfaces;
using SyriBex.Entities.OUTLOOK.Interfaces;
using SyriBex.Services;
using SyriBex.Strategies;
using SyriBex.SynchronizationRanges;

namespace SyriBex.SynchronizationDirections
{
    /// <summary>
    /// One way of a module's synchronisation: merges the two sides' items and writes the result.
    /// </summary>
    public interface ISynchronizationDirection
    {
        string Caption { get; set; }
        EventHandler<ProgressChangedEventArgs> ProgressEventHandler { get; set; }

        /// <summary>
        /// TCom is the mail client's own item type and is passed through to the updating service's
        /// SetOutlookItem.
        /// </summary>
        Task<bool> Merge<TOutlook, TCrm, TCom>(IHostItemUpdatingService updatingService, List<TOutlook> outlookItems, List<TCrm> crmItems,
            SynchronizationStrategy strategy, AbstractSynchronizationSetting setting, List<SyncFilterParameter> filters)
            where TCom : class
            where TOutlook : class, IOutlookItem
            where TCrm : class, ICrmItem;
    }
}
