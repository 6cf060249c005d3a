using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SuiteCRMClient;
using SyriBex.Common;

namespace VelteNor.SynchronizationModule
{
    /// <summary>
    /// Downloads CRM files to their local path when they are needed. Stop abandons the downloads
    /// still running since the last Run.
    /// </summary>
    public class AttachmentDownloadingService
    {
        private readonly CRMUsersession _crmUserSession;
        private CancellationTokenSource _running;

        public AttachmentDownloadingService(CRMUsersession crmUserSession)
        {
            _crmUserSession = crmUserSession;
        }

        public void Run()
        {
            _running = new CancellationTokenSource();
        }

        public void Stop()
        {
            _running?.Cancel();
            _running = null;
        }

        /// <summary>
        /// A file already at its path is not downloaded again; a stopped download writes nothing.
        /// </summary>
        public async Task DownloadAttachment(ILazyDownloading attachment)
        {
            if (File.Exists(attachment.Path))
            {
                return;
            }
            var token = _running?.Token ?? CancellationToken.None;
            var file = await new clsSuiteCRMHelper(_crmUserSession).GetNoteAttachment(attachment.Id).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            Directory.CreateDirectory(Path.GetDirectoryName(attachment.Path));
            File.WriteAllBytes(attachment.Path, file.FileContentInBase64String);
        }
    }
}
