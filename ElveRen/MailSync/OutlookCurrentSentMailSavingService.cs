/*
 * Saves a sent Outlook mail item into the CRM as an outbound Email record, then links the record
 * to email-address records for its recipients and uploads its attachments. DoWork hands off to
 * dowork_internal, which goes in order: build the Email from item properties (getCrmEmail),
 * collect To/CC/BCC addresses (getRecepients, setRecepients), store the record (saveMail), resolve
 * or register address ids (GetEmailAddressesIds), set the relationship, then attachFiles. The done
 * callback runs only when the store returned a non-empty id. Failures are logged rather than
 * thrown out of dowork_internal, which then returns false, and the item is released on every path.
 */
using Microsoft.Office.Interop.Outlook;
using SuiteCRMClient;
using SyriBex.RESTObjects;
using Utils;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text;
using System;
using System.Linq;
using Configs = SolmeDor.Configs;
using SolmeDor.Configs;
using SyriBex.Entities.CRM;
using SyriBex.MiroRenExceptions;
using VelteNor;
using VelteNor.Services;

namespace ElveRen.MailSync
{
    /// <summary>
    /// цей клас обробляє (зберігає ) на сервері пошти вихідні пошти, які відправлені останных відправлених і збереглись в папці "відіслані"
    /// </summary>
    public class OutlookCurrentSentMailSavingService
    {
        /// <summary>
        /// Session whose UserId becomes the owner, creator and assignee of saved records and is
        /// passed to the attachment encoder; it may be null, in which case an empty user id is
        /// used.
        /// </summary>
        private readonly CRMUsersession _crmUserSession;
        /// <summary>
        /// Helper used only for setting the email-to-address relationship; uploads go through the
        /// separate instance in the next field.
        /// </summary>
        private readonly clsSuiteCRMHelper _crmApi;
        private clsSuiteCRMHelper clsSuiteCRMHelper;
        private EmailAddressRegistrationService EmailAddressRegistrationService;

        /// <summary>
        /// Each helper is created here, so one service instance keeps the same clients for every
        /// mail it processes.
        /// </summary>
        public OutlookCurrentSentMailSavingService(CRMUsersession crmUserSession)
        {
            _crmUserSession = crmUserSession;
            _crmApi = new clsSuiteCRMHelper();
            EmailAddressRegistrationService = new EmailAddressRegistrationService(_crmUserSession);
            clsSuiteCRMHelper = new clsSuiteCRMHelper();            
        }

        /// <summary>
        /// async void returns to the caller before the save finishes, so success is reported only
        /// through done and the bool from dowork_internal is discarded.
        /// </summary>
        public async void DoWork(MailItem item, Action<EmailItemAddedEventArgs> done)
        {            
            await dowork_internal(item, done);
        }
        public async Task<bool> dowork_internal(MailItem item, Action<EmailItemAddedEventArgs> done)
        {
            string crmEmailId = string.Empty;
            Email email = null;
            try
            {
                Logger.Message<OutlookCurrentSentMailSavingService>("getting crm email");
                email = getCrmEmail(item);
                Logger.Message<OutlookCurrentSentMailSavingService>("crm email is created");
                var sbTo = new StringBuilder();
                var sbCc = new StringBuilder();
                var sbBcc = new StringBuilder();
                Logger.Message<OutlookCurrentSentMailSavingService>("getting recipients");
                getRecepients(item, sbTo, sbCc, sbBcc);
                // Only the To builder has its trailing ", " removed in getRecepients, so the CC
                // and BCC parts still end with ", "; the combined text is split into single
                // addresses later by EmailAddressesHelper.SeparateEmails.
                string emailAddresses = sbTo + "," + sbCc + "," + sbBcc;
                Logger.Message<OutlookCurrentSentMailSavingService>("email addresses: " + emailAddresses);
                setRecepients(sbTo, sbCc, sbBcc, email);

                Logger.Message<OutlookCurrentSentMailSavingService>("saving email into crm");
                // saveMail returns an empty string both when the save throws and when the CRM
                // gives no id, which is what the check below treats as failure.
                crmEmailId = await saveMail(email, item).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(crmEmailId))
                {
                    Logger.Message<OutlookCurrentSentMailSavingService>("saved. email id: " + crmEmailId);
                    string[] splitsAddresses = EmailAddressesHelper.SeparateEmails(emailAddresses);
                    // The list holds ids of addresses already in the CRM plus those registered
                    // during this call.
                    var emailsAddressesIds = await GetEmailAddressesIds(splitsAddresses);

                    Logger.Message<OutlookCurrentSentMailSavingService>("setting addresses relationships");
                    // Every resolved id is related with the "to" role, including addresses that
                    // came from CC and BCC.
                    await _crmApi.SetRelationshipNameValueList("Emails", crmEmailId, "emailaddress", emailsAddressesIds, "emails_emailaddresses", "to");

                    Logger.Message<OutlookCurrentSentMailSavingService>("relationships are setted");

                    Logger.Message<OutlookCurrentSentMailSavingService>("attaching files");
                    await attachFiles(item, crmEmailId).ConfigureAwait(false);
                    Logger.Message<OutlookCurrentSentMailSavingService>("files are attached");
                    
                    // attachFiles logs its own errors and does not rethrow, so done still fires
                    // when some or all attachments failed to upload.
                    done(new EmailItemAddedEventArgs() { Item = item, RecordId = crmEmailId });

                    return true;
                }
                else
                {
                    
                    Logger.Message<OutlookCurrentSentMailSavingService>("email is not saved to crm");
                }
            }
            catch (Exception exception)
            {
                // The dump of selected item properties is appended to the log message so the
                // failing mail can be identified.
                var dump = tryToGetDump(item);
                Logger.Exception<OutlookCurrentSentMailSavingService>("Abstract current sent message saving service error" + dump, exception, true);
            }
            finally
            {
                // Runs after the callback on success and after logging on failure, so the item is
                // released whichever path was taken.
                CleaningUtil.Clear(item, "do work internal item");
            }
            

            return false;
        }
        private string tryToGetDump(MailItem item)
        {
            // Starting with a space and a newline keeps the dump on its own line after the log
            // message text it is appended to.
            var dump = new StringBuilder(" ").Append(Environment.NewLine);
            try
            {
                // Only the listed properties are dumped; if reading the COM item fails, the
                // returned text holds just the leading space and newline.
                dump.Append("Outlook email dump: ").Append(ObjectDumperEx.DumpCom(item, new string[]{"EntryID","To","CC","BCC","Sent"
                    ,"SenderEmailAddress","CreationTime","Body"}));
            }
            catch (Exception exception)
            {
                Logger.Exception<OutlookCurrentSentMailSavingService>("unable to get outlook item dump", exception, true);
            }
            return dump.ToString();
        }
        /// <summary>
        /// Stores the raw address lists as the name fields; no alias lookup through convertToNames
        /// is done here.
        /// </summary>
        protected void setRecepients(StringBuilder sbTo, StringBuilder sbCc, StringBuilder sbBcc, Email crmEmail)
        {
            crmEmail.to_addrs_names = sbTo.ToString();
            crmEmail.cc_addrs_names = sbCc.ToString();
            crmEmail.bcc_addrs_names = sbBcc.ToString();
        }
        /// <summary>
        /// When the CRM reports an Error it is logged, but ResultString is still returned, so the
        /// caller decides success only by whether an id came back.
        /// </summary>
        protected async Task<string> saveMail(Email email, MailItem OLitem)
        {
            try
            {
                var recordsManager = new RecordsManager<Email>(_crmUserSession);
                var result = await recordsManager.SetRecord(email).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Logger.Exception<OutlookCurrentSentMailSavingService>("set record sugar error: ", new Exception(result.Error),true);
                }
                return result.ResultString;
            }
            catch (Exception exception)
            {
                Logger.Exception<OutlookCurrentSentMailSavingService>("mail saving error", exception, true);

                return "";
            }
        }
        /// <summary>
        /// Each address is appended followed by ", "; recipients of any type other than To, CC or
        /// BCC are skipped.
        /// </summary>
        protected void getRecepients(MailItem OLitem, StringBuilder toStringBuilder, StringBuilder ccStringBuilder, StringBuilder bccStringBuilder)
        {
            try
            {
                var recepients = OLitem.Recipients;
                string bigBrotherAddress = string.Empty;
                foreach (Recipient recepient in recepients)
                {
                    switch (recepient.Type)
                    {
                        case (int)OlMailRecipientType.olTo:
                            {
                                toStringBuilder.Append(recepient.Address + ", ");
                                if (bigBrotherAddress == string.Empty)
                                {
                                    bigBrotherAddress = recepient.Address;
                                }
                                break;
                            }
                        case (int)OlMailRecipientType.olCC:
                            {
                                ccStringBuilder.Append(recepient.Address + ", ");
                                break;
                            }
                        case (int)OlMailRecipientType.olBCC:
                            {
                                bccStringBuilder.Append(recepient.Address + ", ");
                                break;
                            }
                    }
                    // Each recipient COM object is released inside the loop, after its address has
                    // been read.
                    CleaningUtil.Clear(recepient, "recipient");
                }
                CleaningUtil.Clear(recepients, "recipients");
                // Trims the final separator from To only, so "a@x, b@y, " becomes "a@x, b@y"; a
                // builder of two characters or fewer is left as it is.
                if (toStringBuilder.Length > 2)
                {
                    toStringBuilder.Remove(toStringBuilder.Length - 2, 2);
                }
            }
            catch (Exception e)
            {
                Logger.Exception<OutlookCurrentSentMailSavingService>("getRecepients error", e, true);
            }
        }
        /// <summary>
        /// Splits the address list, maps each address to an alias, joins them with ", " and trims;
        /// for example "a@x" with a matching entry named "Ann" gives "Ann &lt;a@x&gt;".
        /// </summary>
        protected string convertToNames(StringBuilder sb, Dictionary<string, eGetEntryListResult> entries)
        {
            var sbNames = new StringBuilder();
            foreach (string s in EmailAddressesHelper.SeparateEmails(sb.ToString()))
            {
                var name = getAlias(s, entries);
                sbNames.Append(name).Append(',').Append(' ');
            }
            if (sbNames.Length > 2)
            {
                sbNames.Remove(sbNames.Length - 2, 2);
            }
            return sbNames.ToString().Trim();
        }
        /// <summary>
        /// Dictionary values are searched in enumeration order, and the first entry whose email1
        /// value equals the address exactly and which has a name field wins; without a match the
        /// address is returned unchanged.
        /// </summary>
        private string getAlias(string email, Dictionary<string, eGetEntryListResult> entries)
        {
            string alias = email;
            foreach (eGetEntryListResult entry in entries.Values)
            {
                var entryListItem = entry.entry_list.FirstOrDefault(x => x.NameValues?.FirstOrDefault(y => y.name == "email1")?.value == email);
                if (entryListItem != null && entryListItem.NameValues != null)
                {
                    var name = entryListItem.NameValues.FirstOrDefault(x => x.name == "name");

                    if (name != null)
                    {
                        // A null name value yields " <a@x>", whose leading space is removed only
                        // by the outer Trim in convertToNames.
                        alias = name.value?.Trim() + " <" + email + ">";

                        return alias;
                    }
                }
            }
            return alias;
        }
        /// <summary>
        /// Date and string reads go through fallback helpers, so a missing property gives the
        /// current time or an empty string instead of failing the whole mail.
        /// </summary>
        protected Email getCrmEmail(MailItem OLitem)
        {
            try
            {
                var user = _crmUserSession != null ? _crmUserSession.UserId : string.Empty;
                Logger.Message<OutlookCurrentSentMailSavingService>("user id: " + user);

                var sentOn = tryGetDate(item => item.SentOn, OLitem, "SentOn");
                Logger.Message<OutlookCurrentSentMailSavingService>("sent on: " + sentOn.ToMySqlDateString());
                // Outlook dates are converted to UTC before formatting as MySQL date strings, and
                // the converted values are the ones stored.
                var sentOnConvertedToUtc = sentOn.ToUniversalTime().ToMySqlDateString();
                Logger.Message<OutlookCurrentSentMailSavingService>("sent on converted: " + sentOnConvertedToUtc);


                var creationTime = tryGetDate(item => item.CreationTime, OLitem, "CreationTime");
                Logger.Message<OutlookCurrentSentMailSavingService>("creationTime: " + creationTime.ToMySqlDateString());
                var creationTimeConvertedToUtc = creationTime.ToUniversalTime().ToMySqlDateString();
                Logger.Message<OutlookCurrentSentMailSavingService>("creationTime: " + creationTimeConvertedToUtc);

                var lastModificationTime = tryGetDate(item => item.LastModificationTime, OLitem, "LastModificationTime");
                Logger.Message<OutlookCurrentSentMailSavingService>("lastModificationTime: " + lastModificationTime.ToMySqlDateString());
                var lastModificationTimeConverted = lastModificationTime.ToUniversalTime().ToMySqlDateString();
                Logger.Message<OutlookCurrentSentMailSavingService>("lastModificationTimeConverted: " + lastModificationTimeConverted);



                var sender = EmailsExtractor.GetSender(OLitem);
                Logger.Message<OutlookCurrentSentMailSavingService>("sender: " + sender);

                var subject = tryGetString(item => item.Subject, OLitem, "Subject");
                var entryId = tryGetString(item => item.EntryID, OLitem, "EntryID");
                var body = tryGetBody(OLitem);

                // message_id holds the Outlook EntryID, and the record is fixed as type "out" with
                // status "sent".
                return new Email(user)
                {
                    name = subject,
                    message_id = entryId,
                    description_html = body,
                    from_addr_name = sender,
                    type = "out",
                    status = "sent",
                    date_sent = sentOnConvertedToUtc,
                    created_by = user,
                    assigned_user_id = user,
                    date_entered = creationTimeConvertedToUtc,
                    date_modified = lastModificationTimeConverted
                };
            }
            catch (Exception exception)
            {
                Logger.Exception<OutlookCurrentSentMailSavingService>("get crm email error", exception, true);

                // Rethrowing sends the failure to dowork_internal's catch, which logs an item dump
                // and returns false without saving.
                throw;
            }
        }

        /// <summary>
        /// On failure this returns DateTime.Now, the local current time, which callers then convert
        /// to UTC like any read value.
        /// </summary>
        private DateTime tryGetDate(Func<MailItem, DateTime> func, MailItem item, string name)
        {
            try
            {
                return func(item);
            }
            catch (Exception exception)
            {
                Logger.Exception<OutlookCurrentSentMailSavingService>($"unable to get date for {name}, setting utc now",exception, true);
                return DateTime.Now;
            }
        }
        private string tryGetString(Func<MailItem, string> func, MailItem item, string name)
        {
            try
            {
               return func(item);
            }
            catch (Exception exception)
            {
                Logger.Exception<OutlookCurrentSentMailSavingService>($"unable to get string for {name}, setting empty string", exception, true);
                return "";
            }
        }
        /// <summary>
        /// A null HTMLBody is turned into an exception so it takes the same fallback path, and the
        /// record is saved with Configs.Errors.FailedBody as its body.
        /// </summary>
        private string tryGetBody(MailItem item)
        {
            try
            {
                var body = item.HTMLBody;
                if (body == null)
                {
                    throw new ArgumentException("HTMLBody is null");
                }
                return body;

            }
            catch (Exception exception)
            {
                Logger.Exception<OutlookCurrentSentMailSavingService>("body html getter caused exception, email will be saved without body", exception, true);
                return Configs.Errors.FailedBody;
            }
        }


        /// <summary>
        /// Returns the id of the first entry in the first non-empty list, in dictionary enumeration
        /// order, or "" when every list is empty.
        /// </summary>
        protected string getBigBrotherId(Dictionary<string, eGetEntryListResult> contactsList)
        {
            foreach (eGetEntryListResult entry in contactsList.Values)
            {
                if (entry.entry_list.Length != 0)
                {
                    return entry.entry_list.FirstOrDefault().id;
                }
            }
            return "";
        }
        /// <summary>
        /// Both helpers fill the shared result list in place, so if an exception stops the second
        /// step the ids found so far are still returned.
        /// </summary>
        protected async Task<List<string>> GetEmailAddressesIds(string[] splitsAddresses)
        {
            List<string> result = new List<string>();

            try
            {
                var emailAddressInfo = await addExistedEmails(splitsAddresses, result);
                await createEmailAddressesIfNeed(splitsAddresses, emailAddressInfo, result);
            }
            catch (Exception exception)
            {
                Logger.Exception<OutlookCurrentSentMailSavingService>("email addresses getting error", exception, true);
            }

            return result;
        }

        /// <summary>
        /// Looks up non-deleted email-address records whose address is in the given list, ordered
        /// by date_entered, and appends every non-null id to result.
        /// </summary>
        private async Task<eGetEntryListResult> addExistedEmails(string[] splitsAddresses, List<string> result)
        {
            var emailFilterWhere = quoteAddressesForQuery(splitsAddresses);
            var where = string.Format("email_addresses.email_address IN ({0}) AND email_addresses.deleted = 0", emailFilterWhere);

            var emailAddressInfo = await new clsSuiteCRMHelper().GetEntryList(Configs.CrmModulesConfig.EmailAddresses.Plural, where, "date_entered",0,false, new string[0]);
            if (emailAddressInfo != null && emailAddressInfo.entry_list != null)
            {
                result.AddRange(emailAddressInfo.entry_list.Where(x=>x != null && x.id != null).Select(x => x.id));
            }

            return emailAddressInfo;
        }

        /// <summary>
        /// Each address is single-quoted with backslashes doubled and quotes doubled, so O'Neil@x
        /// becomes 'O''Neil@x'; a null address becomes ''.
        /// </summary>
        private static string quoteAddressesForQuery(string[] addresses)
        {
            return string.Join(",", addresses.Select(a =>
                "'" + (a ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''") + "'"));
        }

        /// <summary>
        /// An address counts as existing only when some returned entry has an email_address value
        /// exactly equal to it; if the lookup gave no list, every address is registered.
        /// </summary>
        private async Task createEmailAddressesIfNeed(string[] splitsAddresses, eGetEntryListResult emailAddressInfo, List<string> result)
        {
            try
            {
                var addressesNeedToBeCreated = new List<string>();
                foreach (var splitsAddress in splitsAddresses)
                {
                    if (emailAddressInfo?.entry_list == null || !emailAddressInfo.entry_list.Any(x =>
                        x != null && x.NameValues != null && x.NameValues.Any(y =>
                            y.name == "email_address" && y.value == splitsAddress)))
                    {
                        addressesNeedToBeCreated.Add(splitsAddress);
                    }
                }

                // The set drops duplicates, so an address that appears twice is looked up once
                // after registration.
                HashSet<string> creatingBuf = new HashSet<string>();
                if (addressesNeedToBeCreated.Count > 0)
                {
                    foreach (var emailToCreate in addressesNeedToBeCreated)
                    {
                        if (await EmailAddressRegistrationService.RegisterEmailAddress(emailToCreate).ConfigureAwait(false))
                        {
                            creatingBuf.Add(emailToCreate);
                        }
                    }  
                    // Addresses that registered successfully are queried again so that their new
                    // ids are appended to result; failed registrations add no id.
                    await addExistedEmails(creatingBuf.ToArray(), result);
                }
            }
            catch (Exception exception)
            {
                Logger.Exception<OutlookCurrentSentMailSavingService>("addresses saving error", exception, true);
            }

        }

        /// <summary>
        /// Each attachment gets its own try, so one failing attachment does not stop the rest, and
        /// each attachment COM object is released in its finally block.
        /// </summary>
        protected async Task attachFiles(MailItem OLitem, string crmMailId)
        {
            try
            {
                foreach (Attachment attachment in OLitem.Attachments)
                {
                    try
                    {
                        // Attachments larger than 10485760 bytes (10 MiB) are skipped without any
                        // log entry.
                        if (attachment.Size <= 10485760)
                        {
                           await attachFile(attachment, OLitem, crmMailId).ConfigureAwait(false);
                        } 
                    }
                    catch (Exception exception)
                    {
                        // File name and path are read inside their own try because these reads can
                        // also fail; the log then falls back to an empty or partial name.
                        string filename = "";
                        try
                        {
                            filename = attachment.FileName;
                            filename = filename + "(" + attachment.PathName + ")";
                        }
                        catch (Exception)
                        {
                        }

                        Logger.Exception<OutlookCurrentSentMailSavingService>("attach file error: " + filename, exception, true);
                    }
                    finally
                    {
                        CleaningUtil.Clear(attachment, "attachment");
                    }

                }
            }
            catch (Exception exception)
            {
                // The wrapping exception only feeds the log entry and is not rethrown, so the
                // caller treats attaching as finished.
                var e = new SugarAttachmentsSendingException(exception);
                Logger.Exception<OutlookCurrentSentMailSavingService>("files attaching error", e, true);
            }
        }

        /// <summary>
        /// Encodes the attachment with the session user id, or an empty id when there is no
        /// session, and uploads it under its display name to the saved email record.
        /// </summary>
        private async Task attachFile(Attachment attachment, MailItem OLItem, string crmMailId)
        {
            var encodedFile = CRMBase64Encoder.Base64Encode(_crmUserSession != null ? _crmUserSession.UserId : string.Empty, attachment, OLItem);
            await clsSuiteCRMHelper.UploadAttachment(new clsEmailAttachments()
            {
                DisplayName = attachment.DisplayName,
                FileContentInBase64String = encodedFile

            }, crmMailId).ConfigureAwait(false);
        }
    }
}
