using System;
using System.Threading.Tasks;
using SyriBex.EventArgs;
using VelteNor.SynchronizationModule;
using VelteNor.SynchronizationModule.SentMailsSynchronizationModule;

namespace VelteNor.Services
{
    /// <summary>
    /// Keeps the sent mail of the mail client and the CRM in step, on demand and in the
    /// background, reporting to its Notifier.
    /// </summary>
    public abstract class AbstractMailCheckingService : IDisposable
    {
        public EventHandler MailSyncStarted;
        public EventHandler<SynchronizationFinishedEventArgs> MailSyncFinished;
        public EventHandler<SugarEmailSynchronizationProgressEventArgs> MailSyncProgressChanged;

        /// <summary>
        /// True while a pass runs.
        /// </summary>
        public bool IsStarted
        {
            get { return Started; }
        }

        protected bool Started { get; set; }

        /// <summary>
        /// Set when the user cancels the running pass; cleared when the pass finishes.
        /// </summary>
        public bool IsCancelled { get; set; }

        public ISentItemsRefreshingNotifier Notifier { get; set; }

        public AttachmentDownloadingService AttachmentDownloadingService { get; protected set; }

        public abstract Task RefreshCrmEmails();

        public virtual void Dispose()
        {
        }
    }
}
