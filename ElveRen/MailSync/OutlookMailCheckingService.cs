/*
 * Synchronizes mail between Outlook and the CRM, both on a timer and on demand. The constructor
 * starts a background worker whose recurRefresh loop runs a pass, waits the configured number of
 * minutes and repeats, while RefreshCrmEmails runs the same pass when asked. Both paths go through
 * refreshCrmEmails, which lets only one pass run at a time and hands the work to
 * tryToRefreshCrmEmails. That method loads Outlook items, imports them by id, then resolves newly
 * detected mails. Progress and results travel through the base class events to the handlers here,
 * which update the Notifier. Stop and Dispose cancel both the running pass and the loop.
 */
using ElveRen.LocalStore;
using ElveRen.OutlookOriented;
using ElveRen.Properties;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Utils;
using SolmeDor.Configs;
using SyriBex.EventArgs;
using SyriBex.Services;
using VelteNor.Services;
using VelteNor.Tools;
using VelteNor.SynchronizationModule;
using SyriBex.Entities.CRM;
using System.Diagnostics;
using SuiteCRMClient;
using SyriBex.Entities;

namespace ElveRen.MailSync
{
    public class OutlookMailCheckingService : AbstractMailCheckingService
    {
        public const string SUBMIT_TIME_PROPERTY_TAG = "http://schemas.microsoft.com/mapi/proptag/0x00390040";
        readonly CRMUsersession _crmUserSession;
        readonly OutlookProxyObject _outlookProxyObject;

        /// <summary>
        /// Token of the current pass. refreshCrmEmails replaces it under the lock each time a pass
        /// starts, and the loader, importer and resolver of that pass all receive it.
        /// </summary>
        CancellationToken _token;

        /// <summary>
        /// Hosts the timer loop. It is also the lock object in refreshCrmEmails, and its
        /// CancellationPending flag ends the loop.
        /// </summary>
        AbortableBackgroundWorker _abw;

        public OutlookMailCheckingService(OutlookProxyObject outlookProxyObject,
            CRMUsersession crmUserSession)
        {
            _crmUserSession = crmUserSession;
            _outlookProxyObject = outlookProxyObject;

            // These base class events are routed to the Notifier through the handlers below;
            // Dispose detaches them.
            MailSyncProgressChanged += OnMailSyncProgressChanged;
            MailSyncFinished += OnMailSyncFinished;
            AttachmentDownloadingService = new AttachmentDownloadingService(_crmUserSession);

            _abw = new AbortableBackgroundWorker { WorkerSupportsCancellation = true };
            // The handler is async void from the worker's point of view, so DoWork returns at the
            // first await. Faults inside are caught and logged within recurRefresh rather than
            // surfacing through the worker.
            // The owner assigns the Notifier right after construction, so the loop waits for it.
            _abw.DoWork += async (object sender, DoWorkEventArgs e) => { SpinWait.SpinUntil(() => Notifier != null); await recurRefresh(ElveRen.Properties.Settings.Default.SyncSentEmails).ConfigureAwait(false); };
            // Starting here means the first pass runs as soon as the Notifier is set, provided
            // SyncSentEmails is true, with no initial wait.
            _abw.RunWorkerAsync();
        }

        /// <summary>
        /// Started is already true from the guard in refreshCrmEmails. This sets it again and
        /// raises MailSyncStarted, logging handler failures instead of throwing them into the pass.
        /// </summary>
        private void setStarted()
        {
            try
            {
                Started = true;
                MailSyncStarted?.Invoke(this, new EventArgs());
            }
            catch (Exception e)
            {
                Utils.Logger.Exception<OutlookMailCheckingService>("set started error", e);
            }
        }

        /// <summary>
        /// Runs from the finally in refreshCrmEmails, so any pass that passed the guard clears
        /// Started, even after a failure. Without this, every later pass would be skipped.
        /// </summary>
        private void setFinished(VelteNor.Services.SynchronizationResult synchronizationResult)
        {
            try
            {
                IsCancelled = false;
                Started = false;

                MailSyncFinished?.Invoke(this, new SynchronizationFinishedEventArgs()
                {
                    SynchronizationResult = synchronizationResult
                });
            }
            catch (Exception e)
            {
                Utils.Logger.Exception<OutlookMailCheckingService>("set finished error", e);
            }
        }

        private void reportProgress(string action, int percentage)
        {
            try
            {
                // Exceptions from progress handlers are swallowed, so a failing UI update cannot
                // abort a pass.
                if (MailSyncProgressChanged != null)
                {
                    var args = new SugarEmailSynchronizationProgressEventArgs
                    {
                        Action = action,
                        Percentage = percentage
                    };

                    MailSyncProgressChanged?.Invoke(this, args);
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Runs one pass when go is true and the CRM session is active, waits, then calls itself
        /// again until the service is stopped. Each call re-reads SyncSentEmails, so turning the
        /// setting off skips passes but the timer keeps running.
        /// </summary>
        private async Task recurRefresh(bool go)
        {
            try
            {
                Logger.Message<OutlookMailCheckingService>("recurrefresh go = " + go.ToString());
                if (go && _crmUserSession.IsActive())
                {
                    Logger.Message<OutlookMailCheckingService>("start recur refresh");
                    await refreshCrmEmails().ConfigureAwait(false);
                }
            }
            catch (ThreadAbortException e)
            {
                Utils.Logger.Exception<OutlookMailCheckingService>("recur refresh is aborted", e);
            }
            catch (Exception e)
            {
                Utils.Logger.Exception<OutlookMailCheckingService>("Recurrent refrishing error", e);
            }

            // The interval setting is in minutes. For example, 5 gives 5 × 60000 = 300000 ms. The
            // setting is read again on every wait.
            await Task.Delay(Settings.Default.SentMailsCheckingInterval * 60000);
            // This is checked only after the wait, so Stop ends the loop once the current delay
            // has run out, not during it.
            if (_abw.CancellationPending)
            {
                return;
            }

            try
            {
                // Each round awaits a new call rather than looping in place, so the chain of
                // awaited tasks grows by one every interval.
                await recurRefresh(Settings.Default.SyncSentEmails).ConfigureAwait(false);
            } catch (Exception e)
            {
                Utils.Logger.Exception<OutlookMailCheckingService>("danger recur refreshing error on recursion", e);
            }
        }

        /// <summary>
        /// Manual refresh.
        /// </summary>
        public override async Task RefreshCrmEmails()
        {
            await TryToRefreshCrmEmails();
        }

        private async Task TryToRefreshCrmEmails()
        {
            try
            {
                // The attachment download service runs only around a manual pass. It is stopped in
                // finally whether the pass ran, was skipped by the guard or failed.
                AttachmentDownloadingService.Run();
                await refreshCrmEmails().ConfigureAwait(false);
            }
            catch (ThreadAbortException e)
            {
                Utils.Logger.Message<OutlookMailCheckingService>("mail checking is aborted");
            }
            catch (Exception e)
            {
                Utils.Logger.Exception<OutlookMailCheckingService>("Refresh Crm emails error", e);
            }
            finally
            {
                AttachmentDownloadingService.Stop();
            }
        }

        void OnMailSyncProgressChanged(object sender, SugarEmailSynchronizationProgressEventArgs args)
        {
            try
            {
                // Handler errors are shown in a message box instead of propagating back into
                // reportProgress.
                Notifier?.SetProgress(args.Action, args.Percentage);
            }
            catch (Exception e)
            {
                MessageBox.Show("OnMailSyncProgressChanged: " + e.Message);
            }
        }

        void OnMailSyncFinished(object sender, SynchronizationFinishedEventArgs eventArgs)
        {
            try
            {
                // Only a pass that reached its end updates the Notifier; cancelled or failed
                // passes leave it unchanged. The panel opens only when something was imported or
                // resolved: 0 imported and 2 resolved opens it, while 0 and 0 only updates the
                // counts.
                if (eventArgs.SynchronizationResult.Done)
                {
                    if (eventArgs.SynchronizationResult.Imported.Success > 0 || eventArgs.SynchronizationResult.Resolved > 0)
                    {
                        _outlookProxyObject.ShowNotifierPanel();
                    }
                    Notifier.SetResult(eventArgs.SynchronizationResult.Imported.Success, eventArgs.SynchronizationResult.Resolved);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("OnMailSyncFinished: " + e.Message);
            }
        }

        protected async Task refreshCrmEmails()
        {
            Logger.Message<OutlookMailCheckingService>("started = " + Started.ToString() + "; its " + (Started? "bad:(": "ok"));
            // This guard stops passes from overlapping: a timer pass and a manual pass cannot both
            // run, since the check and the set happen under one lock. An inactive session skips
            // the pass without raising any events.
            bool go;
            lock (_abw)
            {
                go = !Started && _crmUserSession.IsActive();
                if (go)
                {
                    // A fresh token source is created for each pass and stored on the Notifier, so
                    // Stop can cancel this pass through it.
                    Notifier.CancellationTokenSource = new CancellationTokenSource();
                    _token = Notifier.CancellationTokenSource.Token;
                    // Ties the new token to this instance for the MayBeAborted(this) checks in
                    // tryToRefreshCrmEmails.
                    CancellationRaiser.WithCancellation(this, _token);
                    Started = true;
                }
            }
            if (go)
            {
                // This result is reported if the pass throws before tryToRefreshCrmEmails returns.
                // This method never sets its Done flag, so OnMailSyncFinished passes it over.
                var result = new VelteNor.Services.SynchronizationResult();

                try
                {
                    setStarted();
                    result = await tryToRefreshCrmEmails();
                }
                catch (Exception e)
                {
                    if (e is OperationCanceledException)
                    {
                        Utils.Logger.Message<OutlookMailCheckingService>("Emails refreshing ancellation");
                    }
                    else
                    {
                        Utils.Logger.Exception<OutlookMailCheckingService>("Emails refreshing big error", e);
                    }
                }
                finally
                {
                    setFinished(result);
                }
            }
        }

        private async Task<VelteNor.Services.SynchronizationResult> tryToRefreshCrmEmails()
        {
            // These are declared outside the try so the finally can report partial counts. If
            // resolving fails after the import, the import counts still reach the result.
            int resolved = 0;
            var imported = default(ImportResult);

            var sw = Stopwatch.StartNew();
            VelteNor.Services.SynchronizationResult synchronizationResult = new VelteNor.Services.SynchronizationResult();
            try
            {
                // Taken before any loading, so the time saved at the end of the pass is the moment
                // the pass began, not when it ended.
                DateTime startedAt = DateTime.Now;

                Logger.Message<OutlookMailCheckingService>("tryToRefreshCrmEmails fired");

                Utils.ListenerCaller.Progress(reportProgress, MessagesConfig.PreparingApplication, -1);
                // The container manager and the loaded container are both disposed when their
                // blocks end, including on cancel or error.
                using (var outlookContainerManager = new ContainersManager(_outlookProxyObject))
                {

                    var outlookLoader = new OutlookMailItemsLoader(_crmUserSession, reportProgress).WithCancellation(_token);

                    Utils.ListenerCaller.Progress(reportProgress, MessagesConfig.GetOutlookItemsMessage, -1);
                    var strategy = new OutlookEmailImporterStrategy(outlookContainerManager, _outlookProxyObject,
                        _crmUserSession, Settings.Default.SyncAttachments);

                    Logger.Message<OutlookMailCheckingService>("receving outlook data");
                    using (var outlookEmails = await outlookLoader.Get(outlookContainerManager))
                    {
                        // Checks between stages let a cancel from Stop end the pass before the
                        // next stage begins.
                        CancellationRaiser.MayBeAborted(this);

                        var itemsImporter = new ItemsImporter<Email>(_crmUserSession, strategy, reportProgress);

                        Utils.ListenerCaller.Progress(reportProgress, MessagesConfig.Synchronizing, -1);

                        Logger.Message<OutlookMailCheckingService>("outlook data: " 
                            + outlookEmails.Ids.Count + " exist; " 
                            + outlookEmails.NewMailsDetected.Count + " new items");

                        Logger.Message<OutlookMailCheckingService>("import");

                        CancellationRaiser.MayBeAborted(this);

                        // Imports by the ids collected from every folder. The token is passed in
                        // so the import can stop partway.
                        imported = await itemsImporter.Import(outlookEmails.Ids, Settings.Default.SyncAttachments, _token)
                                                    .ConfigureAwait(false);

                        Logger.Message<OutlookMailCheckingService>("synchronized from crm to outlook in this session: "
                            + imported.Success + " from " + imported.Total);

                        CancellationRaiser.MayBeAborted(this);

                        Utils.ListenerCaller.Progress(reportProgress, MessagesConfig.ResolvingNewOutlookItems, -1);

                        // Resolving runs only when the load found new mails.
                        if (outlookEmails.NewMailsDetected.Any())
                        {
                            // At most 50 entries go to the log. With 120 new mails, 50 ids are
                            // joined and the full count of 120 is logged.
                            var loggedMails = outlookEmails.NewMailsDetected.Take(Math.Min(outlookEmails.NewMailsDetected.Count, 50));
                            string ids = string.Join(",", loggedMails);
                            Logger.Message<OutlookMailCheckingService>("resolving existed emails (" + outlookEmails.NewMailsDetected.Count +
                                " items): " + ids);

                            resolved = await new OutlookEmailsResolver(_crmUserSession, _outlookProxyObject)
                                                    .WithCancellation(_token)
                                                    .ResolveOutlookEmails(outlookEmails.NewMailsDetected.ToList(), reportProgress);

                            Logger.Message<OutlookMailCheckingService>("synchronized from outlook to crm in this session: "
                                + resolved);
                        }

                        Utils.ListenerCaller.Progress(reportProgress, "Success", -1);
                        // Reached only when both import and resolve complete; a cancelled or
                        // failed pass keeps the previous value.
                        _crmUserSession.Preferences.Set(PublicPreferencesKeys.LastSentItemsSynchronizationAt, startedAt);
                    }
                    // Done is set only here, so any exception above leaves the result marked as
                    // not done.
                    synchronizationResult.Done = true; // if we cat here then it is all done
                }
            }
            catch (OperationCanceledException )
            {
                Utils.Logger.Message<OutlookMailCheckingService>("refreshing is canceled");
            }
            catch (Exception e)
            {
                Utils.ListenerCaller.Progress(reportProgress, "Error is occured", -1);
                Utils.Logger.Exception<OutlookMailCheckingService>("refreshing error", e);
            }
            finally
            {
                // This stops the attachment service for timer passes too, although only the manual
                // path started it.
                AttachmentDownloadingService.Stop();
                Logger.Message<OutlookMailCheckingService>("try to refresh email finally block is reached in " + sw.Elapsed.ToString());
                Console.WriteLine(sw.Elapsed);
                sw.Stop();
                // Counts are filled in even after cancel or error, and Time is read after the
                // stopwatch has stopped.
                synchronizationResult.Imported = imported;
                synchronizationResult.Resolved = resolved;
                synchronizationResult.Time = sw.Elapsed;
            }
            return synchronizationResult;
        }

        /// <summary>
        /// Stop the checking service
        /// </summary>
        private void Stop()
        {
            try
            {
                // Cancelling this source cancels the token of any pass in progress, since
                // refreshCrmEmails took _token from it.
                if (Notifier != null && Notifier.CancellationTokenSource != null)
                {
                    Notifier.CancellationTokenSource.Cancel();
                }

                Logger.Message<OutlookMailCheckingService>("stop");
                // The worker's thread has left at the first await, so the timer loop is ended
                // through the worker's cancel flag. A running pass stops at its next cancellation
                // check and reports its finish from its own finally.
                if (_abw != null)
                {
                    _abw.CancelAsync();
                    Logger.Message<OutlookMailCheckingService>("aborted succefully");
                }
            }
            catch (Exception e)
            {
                Logger.Message<OutlookMailCheckingService>("abort is failed");
                Utils.Logger.Exception<OutlookMailCheckingService>("Outlook mail checking service stopping error", e);
            }
        }

        /// <summary>
        /// Clean up resources. 
        /// </summary>
        public override void Dispose()
        {
            // Stop only cancels; a running pass finishes after these handlers are gone.
            Stop();
            MailSyncProgressChanged -= OnMailSyncProgressChanged;
            MailSyncFinished -= OnMailSyncFinished;
        }
    }
}
