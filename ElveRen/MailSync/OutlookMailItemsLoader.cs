using ElveRen.OutlookOriented;
using Microsoft.Office.Interop.Outlook;
using SuiteCRMClient;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Utils;
using SolmeDor.Configs;

namespace ElveRen.MailSync
{
    public class OutlookMailItemsLoader
    {
        private readonly CRMUsersession _crmUserSession;
        private Action<string, int> _progressListener;
        private CancellationToken _token;

        public OutlookMailItemsLoader(CRMUsersession crmUserSession, Action<string, int> progressListener)
        {
            _crmUserSession = crmUserSession;
            _progressListener = progressListener;
        }

        /// <summary>
        /// Walks every container's folder on a worker task and collects ids and new mails into one
        /// container. The token is checked between folders, and it also cancels the task if it has
        /// not started yet.
        /// </summary>
        public async Task<OutlookMailItemsContainer> Get(ContainersManager manager)
        {
            // The token is held by CancellationRaiser, not by _token, so a cancel that came before
            // the task starts is checked here.
            CancellationRaiser.MayBeAborted(this);
            return await Task.Factory.StartNew(() =>
            {
                var result = new OutlookMailItemsContainer();
                // A missing session gives an empty user name instead of an exception.
                var userName = _crmUserSession != null ? _crmUserSession.UserId : string.Empty;

                var reader = new OutlookMailItemInterpretator(_crmUserSession);
                CancellationRaiser.PopulateCancellationToken(this, reader);

                try
                {
                    // ToArray takes a snapshot, so changes to the manager's list during the walk do
                    // not break the loop.
                    foreach (var sentEmailsFolderContainer in manager.Containers.ToArray())
                    {
                        Logger.Message<OutlookMailItemsLoader>("reworking folder: " + sentEmailsFolderContainer.DisplayName);

                        CancellationRaiser.MayBeAborted(this);

                        // Each progress update carries the name of the folder being read.
                        reader.GetMailItems(result, sentEmailsFolderContainer.Folder, userName, manager,
                            ((d) => { _progressListener(getListenerMessage(sentEmailsFolderContainer.DisplayName), d); })
                        );
                    }
                }
                catch
                {
                    // A cancelled or failed walk returns no container, so the mails collected so
                    // far are released here.
                    result.Dispose();
                    throw;
                }

                return result;
            }, _token);
        }

        /// <summary>
        /// get message render likes to
        /// "getting emails for user@mail.example"
        /// or "gettting emails for personal folders" in case when containers is no DefaultAssociatedContainer (mode 0)
        /// </summary>
        private string getListenerMessage(string address)
        {
            // An empty display name is shown as "Personal folders".
            return new StringBuilder(MessagesConfig.GetOutlookItemsMessage)
                .Append(" for ").Append(string.IsNullOrEmpty(address) ? "Personal folders" : address).ToString();
        }


    }
}
