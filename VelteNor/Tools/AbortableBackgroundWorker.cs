/*
 * Extends BackgroundWorker so that Abort raises a ThreadAbortException on the thread running
 * DoWork, which OnDoWork turns into a cancelled result.
 */
using System.ComponentModel;
using System.Threading;

namespace VelteNor.Tools
{
    /// <summary>
    /// A background worker whose work can be aborted from another thread.
    /// </summary>
    public class AbortableBackgroundWorker : BackgroundWorker
    {
        private Thread _workerThread;

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            _workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true;
                // ResetAbort stops the abort from being rethrown when the catch ends, so the
                // worker finishes normally and reports cancellation.
                Thread.ResetAbort();
            }
            finally
            {
                _workerThread = null;
            }
        }

        public void Abort()
        {
            _workerThread?.Abort();
        }
    }
}
