/*
 * Saves a sent mail item of type T as a CRM email record through a fixed sequence of overridable
 * steps. DoWork lets only one run proceed at a time through a one-slot semaphore and passes the
 * item to dowork_internal. That method builds the email, fills its To, Cc and Bcc name fields and
 * saves it, then links address ids to the saved record and attaches files. Subclasses supply each
 * item-specific step, while the base class fixes their order and logs progress. An exception is
 * logged with a dump of selected item properties and reported as false; done runs only after a
 * full success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SyriBex.Entities.CRM;
using SyriBex.RESTObjects;
using Utils;

namespace VelteNor.Services
{
    public abstract class AbstractCurrentSentMailSavingService<T>
    {
        /// <summary>
        /// One slot, so only one save runs at a time per instance; WaitOne blocks the calling
        /// thread rather than awaiting.
        /// </summary>
        private readonly Semaphore _semaphore = new Semaphore(1, 1);

        protected AbstractCurrentSentMailSavingService() { }

        /// <summary>
        /// async void: callers cannot await completion or see the result, which reaches them only
        /// through done, and done is not called on failure.
        /// </summary>
        public async void DoWork(T item, Action<EmailItemAddedEventArgs> done)
        {
            _semaphore.WaitOne();
            try
            {
                await dowork_internal(item, done);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Release happens after the whole await, which may resume on another thread; a
                // Semaphore has no owning thread, unlike a Mutex, so releasing from there is
                // allowed.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Returns true only when saveMail yields a non-empty id and every later step finishes
        /// without throwing; exceptions are caught here and turned into false.
        /// </summary>
        public async Task<bool> dowork_internal(T item, Action<EmailItemAddedEventArgs> done)
        {
            string emailId = string.Empty;
            Email email = null;
            try
            {
                Logger.Message<AbstractCurrentSentMailSavingService<T>>("getting crm email");
                email = getCrmEmail(item);
                Logger.Message<AbstractCurrentSentMailSavingService<T>>("crm email is created");
                

                StringBuilder sbTo = new StringBuilder();
                StringBuilder sbCc = new StringBuilder();
                StringBuilder sbBcc = new StringBuilder();

                Logger.Message<AbstractCurrentSentMailSavingService<T>>("getting recipients");
                getRecepients(item, sbTo, sbCc, sbBcc);
                // Joined with commas even when a list is empty, e.g. To "a@x", empty Cc and Bcc
                // "b@y" give "a@x,,b@y"; this combined string is what SeparateEmails splits.
                string addresses = sbTo + "," + sbCc + "," + sbBcc;
                Logger.Message<AbstractCurrentSentMailSavingService<T>>("email addresses: " + addresses);
                // Runs before saveMail so the email passed to it already carries the address
                // names.
                setRecepients(sbTo, sbCc, sbBcc, email);


                Logger.Message<AbstractCurrentSentMailSavingService<T>>("saving email into crm");
                emailId = await saveMail(email, item).ConfigureAwait(false);

                // Relationships and attachments need the CRM record id, so they run only after a
                // save that returned one.
                if (!string.IsNullOrEmpty(emailId))
                {
                    Logger.Message<AbstractCurrentSentMailSavingService<T>>("saved. email id: " + emailId);
                    var splittedAddresses = EmailAddressesHelper.SeparateEmails(addresses);

                    var idsList = await GetEmailAddressesIds(splittedAddresses);

                    Logger.Message<AbstractCurrentSentMailSavingService<T>>("setting addresses relationships");
                    setAddressesRelationships(idsList, emailId);
                    Logger.Message<AbstractCurrentSentMailSavingService<T>>("relationships are setted");

                    Logger.Message<AbstractCurrentSentMailSavingService<T>>("attaching files");
                    await attachFiles(item, emailId).ConfigureAwait(false);
                    Logger.Message<AbstractCurrentSentMailSavingService<T>>("files are attached");


                    done(new EmailItemAddedEventArgs() { Item = item, RecordId = emailId });
                    return true;
                }
                else
                {
                    Logger.Message<AbstractCurrentSentMailSavingService<T>>("email is not saved to crm");
                }

            }
            catch(Exception e)
            {
                var dump = tryToGetDump(item);
                Logger.Exception<AbstractCurrentSentMailSavingService<T>>("Abstract current sent message saving service error" + dump, e, true);
            }

            return false;

        }

        private string tryToGetDump(T item)
        {
            // The leading space and newline separate the dump from the log message it is appended
            // to.
            StringBuilder sb = new StringBuilder(" ").Append(Environment.NewLine);
            try
            { 
                sb.Append("Outlook email dump: ").Append(ObjectDumperEx.DumpCom(item,
                    new[] {
                    "EntryID",
                    "To",
                    "CC",
                    "BCC",
                    "Sent",
                    "SenderEmailAddress",
                    "CreationTime",
                    "Body"
                }));
            }
            catch (Exception e)
            {
                // Dump failures are logged and swallowed so the original error is still logged,
                // with whatever text was gathered.
                Utils.Logger.Exception<AbstractCurrentSentMailSavingService<T>>("unable to get outlook item dump", e, true);
            }
            return sb.ToString();
        }

        /// <summary>
        /// dowork_internal calls getCrmEmail, getRecepients, saveMail, GetEmailAddressesIds,
        /// setAddressesRelationships and attachFiles, in that order.
        /// </summary>
        protected abstract Email getCrmEmail(T item);
        protected abstract Task attachFiles(T item, string crmMailId);
        protected abstract Task<string> saveMail(Email email, T item);

        protected abstract string getBigBrotherId(Dictionary<string, eGetEntryListResult> contactsList);
        protected abstract void getRecepients(T item, StringBuilder toStringBuilder, StringBuilder ccStringBuilder, StringBuilder bccStringBuilder);
        protected void setRecepients(StringBuilder sbTo, StringBuilder sbCc, StringBuilder sbBcc, Email crmEmail)
        {

            crmEmail.to_addrs_names = sbTo.ToString();
            crmEmail.cc_addrs_names = sbCc.ToString();
            crmEmail.bcc_addrs_names = sbBcc.ToString();
        }
 
        protected abstract string convertToNames(StringBuilder sb, Dictionary<string, eGetEntryListResult> entries);
        protected abstract void saveInHistory(Dictionary<string, eGetEntryListResult> contactsList, string mailId);

        /// <summary>
        /// Receives the split addresses; the returned ids go, with the saved email id, to
        /// setAddressesRelationships.
        /// </summary>
        protected abstract Task<List<string>> GetEmailAddressesIds(string[] splittedAddresses);

        protected abstract void setAddressesRelationships(List<string> addresses, string mailId);
    }
}
