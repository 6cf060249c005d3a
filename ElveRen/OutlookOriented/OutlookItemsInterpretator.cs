using System.Collections.Generic;
using System.Linq;
using ElveRen.MailSync;
using Microsoft.Office.Interop.Outlook;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Containers;
using SyriBex.Entities.OUTLOOK.Interfaces;
using SyriBex.Factories;
using Utils;
using VelteNor.SynchronizationModule;

namespace ElveRen.OutlookOriented
{
    /// <summary>
    /// Reads mail client items for the synchronisation and the forms.
    /// </summary>
    public static class OutlookItemsInterpretator
    {
        /// <summary>
        /// The folder's items of the module: every item of a CRM folder, and in a shared folder
        /// (calendar, notes) the items carrying the module's category; items marked as another
        /// user's are left out. EntryID is the item's CRM id mark, and the last modification time
        /// is the last synchronisation mark when the item has one.
        /// </summary>
        public static OutlookItemsContainer GetOutlookItemsContainer<TCom, TOutlook>(MAPIFolder folder, string userId, string module, CRMUsersession crmUserSession)
            where TOutlook : IOutlookItem
        {
            var container = new OutlookItemsContainer();
            var comHelper = new COMHelper();
            var mapping = SynchronizationStrategyBuilder.GetSynchronizationStrategy(typeof(TOutlook)).PropertiesMapping;
            var category = CrmCategoriesConfig.ModuleToCategory[module];
            var isCrmFolder = CRMFoldersNamesConfig.Names.Contains(folder.Name);
            foreach (var item in folder.Items.OfType<TCom>())
            {
                var owner = OutlookItemsMarkingHelper.GetAssignedUserMark(item);
                if ((!isCrmFolder && CategorizingHelper.GetCategories(item).IndexOf(category) == -1) || (owner != "" && owner != userId))
                {
                    continue;
                }
                var outlookItem = OutlookItemsFactory.GetOutlookItem(typeof(TOutlook), item);
                foreach (var token in mapping)
                {
                    var value = comHelper.GetProperty(item, token.OutlookKey) ?? string.Empty;
                    comHelper.SetProperty(outlookItem, token.OutlookKey, ConvertationModule.ComToOutlookConfig.GetContract(token.OutlookKey, module)(value));
                }
                outlookItem.EntryID = OutlookItemsMarkingHelper.GetCRMIdMark(item);
                var synchronizedAt = OutlookItemsMarkingHelper.GetLastModificationTimeMark(item);
                if (synchronizedAt != "")
                {
                    outlookItem.LastModificationTime = DateHelper.FromMySqlDateString(synchronizedAt);
                }
                container.Items.Add(outlookItem);
            }
            return container;
        }

        /// <summary>
        /// Sender, recipients, subject and body of the mail selected in the active explorer; empty
        /// when no mail is selected.
        /// </summary>
        public static EmailInfoContainer GetCurrentEmailInfoContainer()
        {
            var mailItem = getSelectedItem() as MailItem;
            if (mailItem == null)
            {
                return new EmailInfoContainer();
            }
            return new EmailInfoContainer
            {
                SenderName = mailItem.SenderName ?? string.Empty,
                SenderAddress = EmailsExtractor.GetSender(mailItem),
                Recipients = mailItem.Recipients.OfType<Recipient>().Select(x => x.Address).ToList(),
                Subject = mailItem.Subject ?? string.Empty,
                Body = mailItem.Body ?? string.Empty
            };
        }

        /// <summary>
        /// What the marks of the item selected in the active explorer say of its CRM record, and
        /// its module from its category; empty when nothing is selected.
        /// </summary>
        public static RecordInfoContainer GetCurrentRecordInfoContainer()
        {
            var item = getSelectedItem();
            if (item == null)
            {
                return new RecordInfoContainer();
            }
            var categories = CategorizingHelper.GetCategories(item);
            return new RecordInfoContainer
            {
                CrmId = OutlookItemsMarkingHelper.GetCRMIdMark(item),
                Module = CrmCategoriesConfig.CategoryToModule.Where(x => categories.IndexOf(x.Key) > -1).Select(x => x.Value).FirstOrDefault() ?? string.Empty,
                AssignedUserId = OutlookItemsMarkingHelper.GetAssignedUserMark(item),
                AssignedUserName = OutlookItemsMarkingHelper.GetCrmUserNameMark(item),
                CrmDomain = OutlookItemsMarkingHelper.GetCrmDomainMark(item),
                LastSynchronizationTime = OutlookItemsMarkingHelper.GetLastModificationTimeMark(item)
            };
        }

        internal static object getSelectedItem()
        {
            var selection = Globals.ThisAddIn.Application.ActiveExplorer().Selection;
            return selection.Count > 0 ? selection[1] : null;
        }
    }
}
