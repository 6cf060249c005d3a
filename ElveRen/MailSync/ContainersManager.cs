using System;
using System.Collections.Generic;
using System.Linq;
using ElveRen.OutlookOriented;
using SyriBex.Common;
using SyriBex.Entities.CRM;

namespace ElveRen.MailSync
{
    /// <summary>
    /// The sent folders of one pass, found when the pass starts and released when it ends, and
    /// the stores whose mail is not handled by the add-in.
    /// </summary>
    public class ContainersManager : IDisposable
    {
        public ContainersManager(OutlookProxyObject outlookProxyObject)
        {
            var discovery = MAPIProxy.Instance.SentEmailsFolders();
            Containers = discovery.AvailableContainers;
            Ignore = discovery.Ignored;
        }

        public List<FolderContainer> Containers { get; private set; }

        public List<string> Ignore { get; private set; }

        /// <summary>
        /// The sent folder of the account the CRM email was sent from, or the first sent folder
        /// when no account matches.
        /// </summary>
        public FolderContainer GetAccountFolderContainer(CrmItemToSyncContainer<Email> crmItemContainer)
        {
            var sender = EmailsExtractor.Extract(crmItemContainer.Item.from_addr_name);
            return Containers.FirstOrDefault(x => string.Equals(x.DisplayName, sender, StringComparison.OrdinalIgnoreCase))
                ?? Containers.FirstOrDefault();
        }

        public void Dispose()
        {
            Containers.ForEach(x => x.Dispose());
        }
    }
}
