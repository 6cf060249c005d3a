/*
 * Imports CRM Email records into an Outlook folder as mail items, for a synchronizer that uses the
 * IItemsImporterStrategy members. Insert drops any email whose extracted sender matches an ignore
 * entry. For the rest, a PostItem with message class IPM.Note, sender properties and sync marks is
 * added to the account folder and saved. That entry is then reopened by EntryID as a MailItem,
 * given its sent time, subject, recipients and decoded HTML body, and saved again. When
 * relationships are included and files are present, each file is downloaded and attached if it
 * exists on disk, followed by another save.
 */
using ElveRen.OutlookOriented;
using SuiteCRMClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Utils;
using Configs = SolmeDor.Configs;
using SyriBex;
using SyriBex.Common;
using SyriBex.Entities.CRM;
using VelteNor.SynchronizationModule;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ElveRen.MailSync
{
    public class OutlookEmailImporterStrategy : IItemsImporterStrategy<Email>
    {
        /// <summary>
        /// Supplies the target folder for each CRM item and the Ignore list of addresses that
        /// Insert checks.
        /// </summary>
        private ContainersManager containersManager;
        private readonly OutlookProxyObject _proxyObject;
        private readonly CRMUsersession _crmUserSession;
        /// <summary>
        /// Performs the Save calls and the HTMLBody assignment by member name on COM objects.
        /// </summary>
        private readonly COMHelper _comHelper;

        public OutlookEmailImporterStrategy(ContainersManager containersManager, OutlookProxyObject proxyObject, CRMUsersession crmUserSession, bool includeRelationships)
        {
            // One-element array holding the relationship request for the notes link, limited to
            // the id, filename and file_mime_type fields.
            RelationshipParameter = new object[] { new Dictionary<string, object> { { "name", "notes" }, { "value", new[] { "id", "filename", "file_mime_type" } } } };
            // Fields that this class reads: date_sent for ordering and sent time, date_modified
            // for the sync mark, from_addr_name for the sender, the address-name fields for To, CC
            // and BCC, and description_html for the body.
            Fields = new[] { "id", "date_sent", "date_modified", "name", "from_addr_name", "description_html", "cc_addrs_names", "bcc_addrs_names", "to_addrs_names", };
            // Orders items by date_sent parsed from its MySQL-style string, which is the same
            // parser that getSentTime uses.
            OrderingExpression = x =>
            {
                return DateHelper.FromMySqlDateString(x.date_sent);
            };
            this.containersManager = containersManager;
            _proxyObject = proxyObject;
            _crmUserSession = crmUserSession;
            // Controls whether createMailItemFromEmail adds attachments at all.
            IncludeRelationships = includeRelationships;
            _comHelper = new COMHelper();
        }


        #region IItemsImporterStrategy
        public Func<Email, DateTime> OrderingExpression { get; set; }
        public object[] RelationshipParameter { get; set; }
        public string[] Fields { get; set; }
        public bool IncludeRelationships { get; set; }

        /// <summary>
        /// Returns true only when an Outlook item was created and saved. An ignored sender returns
        /// false. Any exception, including one raised while resolving the folder, is logged and
        /// also returns false instead of propagating.
        /// </summary>
        public async Task<bool> Insert(CrmItemToSyncContainer<Email> crmItemContainer)
        {
            try
            {
                var sender = EmailsExtractor.Extract(crmItemContainer.Item.from_addr_name);
                var folderContainer = containersManager.GetAccountFolderContainer(crmItemContainer);
                Logger.Message<OutlookEmailImporterStrategy>($"add message to folder: {folderContainer.DisplayName}; sender: {sender}");
                // Both sides pass through EmailsExtractor.Extract and are compared ordinally,
                // ignoring case, so a difference in letter case alone never prevents a match.
                var ignoreContains = containersManager.Ignore.Any(x => EmailsExtractor.Extract(x).Equals(sender, StringComparison.OrdinalIgnoreCase));
                if (!ignoreContains)
                {
                    return await createMailItemFromEmail(crmItemContainer, folderContainer, sender).ConfigureAwait(false);
                }
                else
                {
                    Logger.Message<OutlookEmailImporterStrategy>("this email is from ignored box");
                }
            }
            catch (Exception e)
            {
                Logger.Exception<OutlookMailCheckingService>("item inserting error", e, true);
            }
            return false;
        } 
        #endregion

        /// <summary>
        /// create mail item from crm email
        /// </summary>
        /// <param name="crmItemContainer"></param>
        /// <param name="folderContainer"></param>
        /// <param name="sender"></param>
        /// <returns></returns>
        private async Task<bool> createMailItemFromEmail(CrmItemToSyncContainer<Email> crmItemContainer, FolderContainer folderContainer, string sender)
        {
            // Declared outside the try so that catch can delete, and finally can release, whatever
            // item was obtained before a failure.
            Microsoft.Office.Interop.Outlook.MailItem mailItem = null;             //tady se ukládá outlook verze emailu
            try
            {
                Logger.Message<OutlookEmailImporterStrategy>("create mail item in account folder");
                // Creates a saved PostItem and returns the same entry reopened through the session
                // as a MailItem. If that step fails, it removes its own entry and rethrows, so
                // mailItem stays null here.
                mailItem = createMailItemInAccountFolder(crmItemContainer, folderContainer, sender);         //vytvoření object

                Logger.Message<OutlookEmailImporterStrategy>("mail item is created");

                Logger.Message<OutlookEmailImporterStrategy>("setting senton datetime");
                // Errors while setting the sent time are logged inside setSentOnValue and do not
                // stop the import.
                mailItem = setSentOnValue(mailItem, crmItemContainer.Item);             //set poslaný čas na crm date sent
                Logger.Message<OutlookEmailImporterStrategy>("senton datetime is set");

                Logger.Message<OutlookEmailImporterStrategy>("importing mail data");
                mailItem = importDataToMailItem(crmItemContainer.Item, mailItem);       //přidání polí do novýho object posrtu item
                Logger.Message<OutlookEmailImporterStrategy>("mail data is imported");

                Logger.Message<OutlookEmailImporterStrategy>("saving item");
                // The first save stores the fields before attachments are added. SetAttachments
                // logs its own errors rather than throwing, so a failed attachment leaves this
                // saved version in place.
                save(mailItem);     //save object do složek

                // Files is enumerated here by Any and then again inside SetAttachments.
                if (IncludeRelationships && crmItemContainer.Files.Any())       //kontrola odkazu na soubory
                {
                    Logger.Message<OutlookEmailImporterStrategy>("setting attachments");
                    await SetAttachments(mailItem, crmItemContainer.Files);
                    Logger.Message<OutlookEmailImporterStrategy>("attachments is set");

                    Logger.Message<OutlookEmailImporterStrategy>("saving item");
                    // The second save persists the attachments added to the already stored item.
                    save(mailItem);         //uložení mailového objektu
                }
                Logger.Message<OutlookEmailImporterStrategy>("saved");

                Logger.Message<OutlookEmailImporterStrategy>("moving to sent folder");

                Logger.Message<OutlookEmailImporterStrategy>("moved");
                return true;
            }
            catch (Exception e)
            {
                // Removes the partly built item so that a failed import leaves no incomplete copy
                // in the folder; the method then returns false.
                if (mailItem != null) mailItem.Delete();
                Logger.Exception<OutlookEmailImporterStrategy>("error in email creating", e, true);
            }
            finally
            {
                if (mailItem != null)
                {
                    // Releases the COM reference on both the success and failure paths, after any
                    // delete done in catch.
                    CleaningUtil.Clear(mailItem, "mail item");
                }
            }
            return false;
        }

        /// <summary>
        /// Attachments are processed one at a time, and each awaits its download before it is
        /// added. The first exception stops the loop and is logged but not rethrown, so any
        /// remaining attachments are skipped.
        /// </summary>
        public async Task SetAttachments(object mailItem, IEnumerable<ILazyDownloading> attachments)
        {
            try
            {
                foreach (var attachment in attachments)
                {
                    await attach(mailItem as Outlook.MailItem, attachment);
                }
            }
            catch (Exception e)
            {
                Logger.Exception<OutlookHostItemsUpdatingService>("Parallel attaching error", e, true);
            }
        }

        private async Task attach(Outlook.MailItem mailItem, ILazyDownloading attachment)
        {
            // By-value attachment copies the file from its downloaded local path into the mail
            // item.
            if (await attachmentIsExistsOnMachine(attachment))
            {
                mailItem.Attachments.Add(attachment.Path, Outlook.OlAttachmentType.olByValue);
            }
            else
            {
                Logger.Message<OutlookHostItemsUpdatingService>("Attachment is not found on local machine");
            }
        }

        /// <summary>
        /// Always awaits a download first. Success is then judged only by whether a file exists at
        /// downloading.Path once the download returns.
        /// </summary>
        private async Task<bool> attachmentIsExistsOnMachine(ILazyDownloading downloading)
        {
            await _proxyObject.MailCheckingService.AttachmentDownloadingService.DownloadAttachment(downloading);
            return fileIsLoaded(downloading);
        }

        private bool fileIsLoaded(ILazyDownloading downloading)
        {
            return System.IO.File.Exists(downloading.Path);
        }

        /// <summary>
        /// Turns the EntryID returned by createPostitem into a MailItem through the session. On
        /// failure, it releases any item it obtained, deletes the entry by id and rethrows the
        /// original exception.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.MailItem createMailItemInAccountFolder(CrmItemToSyncContainer<Email> crmItemContainer, FolderContainer folderContainer, string sender)
        {
            Microsoft.Office.Interop.Outlook.MailItem item = null;      //objekt, kam se přidávají jednotlivé outlook emaily
            var id = "";
            try
            {
                id = createPostitem(folderContainer, crmItemContainer, sender);     //vytváření post item objektu
                item = Globals.ThisAddIn.Application.Session.GetItemFromID(id) as Microsoft.Office.Interop.Outlook.MailItem;
                return item;
            }
            catch (Exception e)
            {
                Logger.Exception<OutlookEmailImporterStrategy>("createMailItemInAccountFolder is failed", e, true);
                CleaningUtil.Clear(item, $"mail item with id: {id}");
                tryToRemoveRedundantPostItem(id);
                throw;
            }
        }

        /// <summary>
        /// Cleanup is best effort: a failed lookup or delete is only logged, so the caller's
        /// original exception is the one that gets rethrown.
        /// </summary>
        private void tryToRemoveRedundantPostItem(string id)
        {
            try
            {
                var item = Globals.ThisAddIn.Application.Session.GetItemFromID(id);
                if (item != null)
                {
                    item.Delete();
                    CleaningUtil.Clear(item, $"mail item with id: {id}");
                }
            }
            catch (Exception e)
            {
                Logger.Exception<OutlookEmailImporterStrategy>($"silent error: unable to delete item {id}", e, true);
            }
        }

        /// <summary>
        /// vytvořný OutlookSpostitem
        /// </summary>
        /// <param name="folderContainer"></param>
        /// <param name="crmItemContainer"></param>
        /// <param name="sender"></param>
        /// <returns></returns>
        private string createPostitem(FolderContainer folderContainer, CrmItemToSyncContainer<Email> crmItemContainer, string sender)
        {
            // Returns only the EntryID, not the object, and the PostItem is released in finally.
            // The save happens before EntryID is read, so a stored entry exists for the caller to
            // reopen.
            Outlook.PostItem item = null;
            try
            {
                Logger.Message<OutlookEmailImporterStrategy>("create postitem");

                item = folderContainer.Folder.Items.Add(Outlook.OlItemType.olPostItem);                             //vytvoření posrtitem na folder
                // IPM.Note is Outlook's message class for mail, which lets the stored post be
                // reopened as a MailItem.
                item.MessageClass = "IPM.Note";                                                             //access path, co přiradí přidok hodnot do mailového objektu
                // Both this property and the next are set to the same extracted sender string.
                item.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x0042001E", sender);                            //nastavení odesílatelů
                item.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x0065001E", sender);
                item.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10800003", -1);                        //nastavení flagu

                // The marks are written before the save below, so they are stored with the first
                // save of the entry.
                markItem(item, crmItemContainer.Item);                                                      //označení pro synchronizaci
                _comHelper.InvokeMethodSave(item);
                return item.EntryID;
            }
            catch (Exception e)
            {
                Logger.Exception<OutlookEmailImporterStrategy>("post item creation is failed", e, true);
                throw;
            }
            finally
            {
                if (item != null)
                {
                    CleaningUtil.Clear(item, "post item");
                    item = null;
                }
            }
        }

        /// <summary>
        /// Uses the folder's recipient address entry as the Sender when one is available; otherwise
        /// it creates a session recipient from the extracted sender string. Errors are logged, and
        /// the item is returned in either case.
        /// </summary>
        private Outlook.MailItem setSender(Outlook.MailItem mailItem, CrmItemToSyncContainer<Email> crmItemContainer, FolderContainer folderContainer, string sender)
        {
            try
            {
                Logger.Message<OutlookEmailImporterStrategy>(new StringBuilder("set sender using recipient for ")
                    .Append(crmItemContainer.Item.from_addr_name)
                    .Append(' ').Append('(').Append(sender).Append(')')
                    .ToString());

                if (folderContainer.Recipient != null && folderContainer.Recipient.AddressEntry != null)
                {
                    mailItem.Sender = folderContainer.Recipient.AddressEntry;
                }
                else
                {
                    var newRecipient = Globals.ThisAddIn.Application.Session.CreateRecipient(sender);                //nastavení příjemce
                    mailItem.Sender = newRecipient.AddressEntry;                                                     //nastevení mail info

                }
            }
            catch (Exception e)
            {
                Logger.Exception<OutlookEmailImporterStrategy>("unable to set sender. email is saved without this information", e, true);
            }
            return mailItem;
        }

        /// <summary>
        /// Writes the submit-time property only when the Outlook version is above 14. For example,
        /// version 15 sets it, while version 14 logs a message and skips it. Any error is logged,
        /// and the item is returned without the value.
        /// </summary>
        private Outlook.MailItem setSentOnValue(Outlook.MailItem mailItem, Email email)
        {
            try
            {
                if (_proxyObject.CurrentVersion > 14)
                {
                    var sentValue = getSentTime(email);
                    mailItem.PropertyAccessor.SetProperty(OutlookMailCheckingService.SUBMIT_TIME_PROPERTY_TAG, sentValue);
                }
                else
                {
                    Logger.Message<OutlookEmailImporterStrategy>("sent on setting is unavailable for current version of outlook (" + _proxyObject.CurrentVersion + ")");
                }
            }
            catch (Exception e)
            {
                Logger.Exception<OutlookEmailImporterStrategy>("unable to set senton property. email will be saved without this information", e, true);
            }
            return mailItem;
        }


        /// <summary>
        /// Naplnění obsahu emailu daty z CRM.
        /// </summary>
        /// <param name="email"></param>
        /// <param name="mailItem"></param>
        private Outlook.MailItem importDataToMailItem(Email email, Outlook.MailItem mailItem)
        {
            // Null or empty CRM fields are assigned as they are, with no fallback values.
            mailItem.Subject = email.name;              //mail subject
            mailItem.To = email.to_addrs_names;         //příjemce
            mailItem.CC = email.cc_addrs_names;         //kopie pro
            mailItem.BCC = email.bcc_addrs_names;       //skrytá kópie pro

            // UrlDecode also turns '+' into a space, so 'a+b%3Cp%3E' becomes 'a b<p>'.
            var decodedBody = WebUtility.UrlDecode(email.description_html);         //dekódování těla emailu
            updateBodyHtml(mailItem, decodedBody);      //nastavení textu mailu jako HTML(problémy při renderu v outlook)

            return mailItem;
        }

        /// <summary>
        /// Assigns HTMLBody by member name through COMHelper instead of through the typed interop
        /// property.
        /// </summary>
        public void updateBodyHtml(object mailItem, string html)
        {
            _comHelper.SetProperty(mailItem, "HTMLBody", html);
        }

        private void save(Outlook.MailItem mailItem)
        {
            _comHelper.InvokeMethodSave(mailItem);
        }

        /// <summary>
        /// Unlike the other helpers, this one rethrows after logging, so callers must handle a
        /// failed move themselves.
        /// </summary>
        public void MoveToSent(Outlook.MailItem mailItem, Outlook.MAPIFolder folder)
        {
            try
            {
                mailItem.Move(folder);
            }
            catch (Exception e)
            {
                Logger.Exception<OutlookHostItemsUpdatingService>("Move to sent error", e, true);
                throw;
            }
        }

        /// <summary>
        /// Writes the CRM id, the current CRM user marks and date_modified onto the item. It then
        /// assigns the category named by the configured Emails plural.
        /// </summary>
        private void markItem(Outlook.PostItem mailItem, Email email)
        {
            OutlookItemsMarkingHelper.SetCRMIdMark(mailItem, email.id, false);
            OutlookItemsMarkingHelper.SetCrmUserMarks(mailItem, _crmUserSession, false);
            OutlookItemsMarkingHelper.SetLastModificationTimeMark(mailItem, email.date_modified, false);
            CategorizingHelper.Categorize(mailItem, Configs.CrmModulesConfig.Emails.Plural);
        }

        /// <summary>
        /// get email.date_sent as DateTime
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        private DateTime getSentTime(Email email)
        {
            // Uses the same parser as OrderingExpression. The user time zone offset is only logged
            // and is not applied to the returned value.
            var dateSent = DateHelper.FromMySqlDateString(email.date_sent);
            Logger.Message<OutlookEmailImporterStrategy>($"converted time: {email.date_sent} to {dateSent.ToString("s")}, user offset: {_crmUserSession.UserTimeZoneOffset}");
            return dateSent;
        }
    }
}
