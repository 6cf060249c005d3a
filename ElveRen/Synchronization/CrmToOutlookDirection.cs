/*
 * Pushes CRM data into Outlook for one module. MergingHelper.MergeOut combines the Outlook and CRM
 * lists into the items to write, and existing Outlook COM objects are gathered by EntryID. A
 * bounded Parallel.ForEach then hands each item to the updating service, together with that lookup
 * and the module's folder. Every COM object the service returns is stamped with the item's last
 * modification time. Each finished item, failed or not, advances a shared counter that drives
 * percentage progress events.
 */
using ElveRen.OutlookOriented;
using Microsoft.Office.Interop.Outlook;
using SuiteCRMClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utils;
using SolmeDor.Configs;
using SyriBex.Entities.CRM.Interfaces;
using SyriBex.Entities.OUTLOOK.Interfaces;
using SyriBex.Services;
using SyriBex.Strategies;
using SyriBex.SynchronizationDirections;
using SyriBex.SynchronizationRanges;

namespace ElveRen.Synchronization
{
    public class CrmToOutlookDirection : ISynchronizationDirection
    {
        public string Caption { get; set; }
        public EventHandler<ProgressChangedEventArgs> ProgressEventHandler { get; set; }

        private readonly CRMUsersession _crmUserSession;
        public CrmToOutlookDirection(CRMUsersession crmUserSession)
        {
            this._crmUserSession = crmUserSession;
        }

        /// <summary>
        /// Always returns true once the loop finishes. A rethrown worker exception makes
        /// Parallel.ForEach stop starting new items and throw an AggregateException out of Merge
        /// instead.
        /// </summary>
        public async Task<bool> Merge<TOutlook, TCrm, TCom>(IHostItemUpdatingService updatingService, List<TOutlook> outlookItems, List<TCrm> crmItems,
            SynchronizationStrategy strategy, AbstractSynchronizationSetting setting, List<SyncFilterParameter> filters)
            where TCom : class
            where TOutlook : class, IOutlookItem
            where TCrm : class, ICrmItem
        {
            // Resets the shared counter so progress for this module starts from zero.
            doneIndex = 0;

            var merger = new MergingHelper<TOutlook, TCrm>(_crmUserSession);
            Logger.Message<CrmToOutlookDirection>("CrmToOutlookDirection merging started for " + strategy.Module);
            var resultItems = merger.MergeOut(outlookItems, crmItems, strategy, setting, filters);
            // Built after the merge, which gives the items matched by comparison rules their CRM id,
            // and before the parallel loop so workers look up existing COM items by EntryID
            // instead of fetching them concurrently.
            Dictionary<string, TCom> comContainers = getComContainers<TCom, TOutlook>(outlookItems);
            Logger.Message<CrmToOutlookDirection>("CrmToOutlookDirection merging is done, result items count: " + resultItems.Count);
            var folder = ItemsTypesRelationship.FoldersGetters[typeof(TOutlook)]();
            totalIndex = resultItems.Count;
            Parallel.ForEach(resultItems, new ParallelOptions { MaxDegreeOfParallelism = SynchronizingParallelismConfiguration.MaxThreadsInCrmDetailsDownloading },
             outlookItem =>
            {
                try
                {
                    // The OutlookKey of every property mapping is collected anew for each item and
                    // passed to the service as its ignore list.
                    string[] ignore = (from x in strategy.PropertiesMapping select x.OutlookKey).ToArray();
                    TCom res = updatingService.SetOutlookItem<TOutlook, TCom>(outlookItem, ignore, strategy.ComparationRules, strategy.Module, comContainers, folder);

                    if (res != null)
                    {
                        OutlookItemsMarkingHelper.SetLastModificationTimeMark(res, DateHelper.ToMySqlDateString(outlookItem.LastModificationTime), true);
                    }
                    else
                    {
                        Logger.Message<CrmToOutlookDirection>("comItem is null");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception<CrmToOutlookDirection>("parallel foreach error", ex);
                    throw;
                }
                finally
                {
                    // Interlocked keeps the count exact when several workers finish at once, and
                    // because this is in finally, failed items count too.
                    int done = Interlocked.Increment(ref doneIndex);
                    ProgressChanged(done, totalIndex);
                }
            });

            Logger.Message<CrmToOutlookDirection>("CrmToOutlookDirection merging is saved");

            return true;
        }

        /// <summary>
        /// Skips items with no EntryID, keeps the first object seen for a repeated EntryID, and
        /// drops objects that are not a TCom, so GetOlItem runs once per distinct EntryID.
        /// </summary>
        private Dictionary<string, TCom> getComContainers<TCom, TOutlook>(List<TOutlook> outlookItems)
            where TCom : class
            where TOutlook : class, IOutlookItem
        {
            var result = new Dictionary<string, TCom>();
            foreach (var item in (from x in outlookItems where !string.IsNullOrEmpty(x.EntryID) select x).ToList())
            {
                if (!result.ContainsKey(item.EntryID))
                {
                    var outlookItemObj = item.GetOlItem();
                    if (outlookItemObj as TCom != null)
                    {
                        result.Add(item.EntryID, (TCom)outlookItemObj);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Each Merge call sets this to its result count, and doneIndex is reset there too.
        /// </summary>
        private int totalIndex = 1;
        private volatile int doneIndex = 0;
        public void ProgressChanged(int done, int total)
        {
            // Rounds the fraction to two places before scaling: done 1 of total 3 gives 0.33 and
            // then 33 percent, and 2 of 3 gives 0.67 and then 67.
            int val = (int)Math.Round(100 * Math.Round((double)done / total, 2));
            if (ProgressEventHandler != null)
            {
                ProgressEventHandler(this, new ProgressChangedEventArgs(val, this));
            }
        }
    }
}
