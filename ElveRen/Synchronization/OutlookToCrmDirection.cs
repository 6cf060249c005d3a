/*
 * Sends Outlook changes to the CRM for one module. MergingHelper.MergeIn yields CRM items, each
 * mapped property is converted in place through the module's sending contract, and the items are
 * then saved one at a time through RecordsManager. After each save, the matching Outlook item is
 * marked with the returned id, the session's user and its last modification time. Progress events
 * are raised during the conversion pass, not during saving.
 */
using ElveRen.OutlookOriented;
using SuiteCRMClient;
using static SuiteCRMClient.ConvertationModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Utils;
using SyriBex.Entities.CRM.Interfaces;
using SyriBex.Entities.OUTLOOK.Interfaces;
using SyriBex.Services;
using SyriBex.Strategies;
using SyriBex.SynchronizationDirections;
using SyriBex.SynchronizationRanges;

namespace ElveRen.Synchronization
{
    public class OutlookToCrmDirection : ISynchronizationDirection
    {
        public string Caption { get; set; }
        public EventHandler<ProgressChangedEventArgs> ProgressEventHandler { get; set; }

        private readonly CRMUsersession _crmUserSession;
        public OutlookToCrmDirection(CRMUsersession crmUserSession)
        {
            this._crmUserSession = crmUserSession;
        }

        public async Task<bool> Merge<TOutlook, TCrm, TCom>(IHostItemUpdatingService updater, List<TOutlook> outlookItems, List<TCrm> crmItems,
            SynchronizationStrategy strategy, AbstractSynchronizationSetting setting, List<SyncFilterParameter> filters)
            where TOutlook : class, IOutlookItem
            where TCrm : class, ICrmItem
            where TCom : class
        {
            doneIndex = 0;
            Logger.Message<CrmToOutlookDirection>("OutlookToCrmDirection merging is started for " + strategy.Module);
            var merger = new MergingHelper<TOutlook, TCrm>(_crmUserSession);
            var resultItems = merger.MergeIn(outlookItems, crmItems, strategy, setting);
            totalIndex = resultItems.Count;
            var comHelper = new COMHelper();
            
            Logger.Message<CrmToOutlookDirection>("OutlookToCrmDirection merging is done, result items count: " + resultItems.Count);
            // A conversion error is logged and rethrown, which ends the whole Merge before any
            // record is saved.
            resultItems.ForEach(x =>
            {
                (from y in strategy.PropertiesMapping select y.CrmKey).ToList().ForEach(y =>
                 {
                     // Each CrmKey is read, passed through the converter BeforeCmsSendingConfig
                     // returns for that key and module, and written back to the same property.
                     object sourceValue = comHelper.GetProperty(x, y);
                     try
                     {
                         object targetValue = BeforeCmsSendingConfig.GetContract(y, strategy.Module)(sourceValue);
                         comHelper.SetProperty(x, y, targetValue);
                     }
                     catch (Exception ex)
                     {
                         Logger.Exception<OutlookToCrmDirection>("Crm property setting error: " + y, ex);
                         throw;
                     }
                 });

                // This pass runs on one thread, so a plain increment is enough. Progress therefore
                // reaches 100 percent before any record is sent.
                doneIndex++;
                ProgressChanged(doneIndex, totalIndex);
            });

            // Saves run in sequence, each awaited. A failed save or marking is logged and skipped
            // so later items still go through, and Merge still returns true.
            foreach (var crmItem in resultItems)
            {
                try
                {

                    // The ResultString of the save response is taken as the CRM record id used for
                    // the marks below.
                    var res = await new RecordsManager<TCrm>(_crmUserSession).SetRecord(crmItem);
                    var resultId = res.ResultString;
                    // Items without a linked Outlook item, or whose COM object is null, are saved
                    // but left unmarked.
                    var outlookItem = crmItem.GetOutlookItem();
                    if (outlookItem != null)
                    {
                        object item = outlookItem.GetOlItem();
                        if (item != null)
                        {
                            // Marking the Outlook item with the server ID and the user links it to
                            // the created or updated CRM record and its owner; the time sent as its
                            // date_modified becomes its synchronisation mark, so the next run does
                            // not send it again.
                            OutlookItemsMarkingHelper.SetCRMIdMark(item, resultId, false);
                            OutlookItemsMarkingHelper.SetCrmUserMarks(item, _crmUserSession, false);
                            OutlookItemsMarkingHelper.SetLastModificationTimeMark(item, DateHelper.ToMySqlDateString(outlookItem.LastModificationTime), true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception<OutlookToCrmDirection>("Merge error: SetRecord failed", ex);
                }
            }
            Logger.Message<CrmToOutlookDirection>("OutlookToCrmDirection merging is marked");

            return true;
        }

        private int totalIndex = 1;
        private volatile int doneIndex = 0;
        public void ProgressChanged(int done, int total)
        {
            // Same rounding as the other direction: done 1 of total 4 gives 0.25 and then 25
            // percent.
            int val = (int)Math.Round(100 * Math.Round((double)done / total, 2));
            if (ProgressEventHandler != null)
            {
                ProgressEventHandler(this, new ProgressChangedEventArgs(val, this));
            }
        }
    }
}
