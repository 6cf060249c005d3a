/*
 * Hands a finished pass's result to MailSyncFinished handlers.
 */
namespace VelteNor.Services
{
    public class SynchronizationFinishedEventArgs : System.EventArgs
    {
        public SynchronizationResult SynchronizationResult { get; set; }
    }
}
