using System.Threading;

namespace VelteNor.SynchronizationModule.SentMailsSynchronizationModule
{
    /// <summary>
    /// Shows the user a sent mail pass: its progress, a way to cancel it, and its result.
    /// </summary>
    public interface ISentItemsRefreshingNotifier
    {
        bool Visible { get; set; }

        /// <summary>
        /// Cancels the running pass.
        /// </summary>
        CancellationTokenSource CancellationTokenSource { get; set; }

        void SetProgress(string action, double percentage);

        /// <summary>
        /// How many emails came from the CRM and how many went to it.
        /// </summary>
        void SetResult(int fromCrm, int toCrm);
    }
}
