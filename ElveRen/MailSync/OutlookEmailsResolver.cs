/*
 * Sends a list of Outlook mail items one at a time through the current sent-mail saving service
 * and reports progress to a listener. The counters are reset on each call, and each processed item
 * is followed by a 100 ms pause. The method returns how many items the service reported as saved.
 */
using ElveRen.OutlookOriented;
using SuiteCRMClient;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utils;
using Configs = SolmeDor.Configs;
using VelteNor.Services;

namespace ElveRen.MailSync
{
    public class OutlookEmailsResolver
    {
        private readonly CRMUsersession _crmUserSession;
        private readonly OutlookProxyObject _outlookProxyObject;
        private readonly OutlookCurrentSentMailSavingService _currentSentMailSavingService;
        /// <summary>
        /// Counters stored on the instance and reset at the start of each ResolveOutlookEmails
        /// call.
        /// </summary>
        private volatile int success = 0;
        private volatile int index = 0;

        public OutlookEmailsResolver(CRMUsersession crmUserSession, OutlookProxyObject outlookProxyObject)
        {
            this._crmUserSession = crmUserSession;
            this._outlookProxyObject = outlookProxyObject;
            this._currentSentMailSavingService = this._outlookProxyObject.OutlookCurrentSentMailSavingService;
        }

        public async Task</*resolved item count*/int> ResolveOutlookEmails(List<Microsoft.Office.Interop.Outlook.MailItem> outlookEmails, Action<string, int> listener)
        {
            var working = true;
            int items = outlookEmails.Count;
            index = 0;
            success = 0;

            foreach (var outlookEmail in outlookEmails)
            {
                // A null item or an inactive CRM session skips the item without advancing index,
                // so the reported progress can finish below 100.
                if (!working) continue;
                if (outlookEmail == null) continue;
                if (!_crmUserSession.IsActive()) continue;

                try
                {
                    // Cancellation arrives as OperationCanceledException, which is rethrown and
                    // ends the loop; any other error is logged and the loop continues.
                    CancellationRaiser.MayBeAborted(this);
                    if (await _currentSentMailSavingService.dowork_internal(outlookEmail, _outlookProxyObject.MailItemAddDone))
                        ++success;
                    await Task.Delay(100);
                }
                catch (System.OperationCanceledException)
                {
                    Logger.Message<OutlookEmailsResolver>("resolving is cancelled");
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Exception<OutlookMailCheckingService>("unable to save sent email to crm", e, true);
                }
                ++index;
                // The percentage is truncated: with 3 items, it is 33.33 after the first and
                // reported as 33.
                double percent = 100.0 * ((double)index / items);
                listener.Invoke(Configs.MessagesConfig.ResolvingNewOutlookItems, (int)percent);
            }

            return success;
        }
    }
}
