using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ElveRen.LocalStore;
using ElveRen.OutlookOriented;
using ElveRen.Properties;
using ElveRen.SynchronizationModule;
using Microsoft.Office.Interop.Outlook;
using SuiteCRMClient;
using SyriBex.Entities.CRM;
using Utils;
using VelteNor.Services;
using Xunit;

namespace ElveRen.Tests
{
    [Collection("CRM")]
    public class MailTests
    {
        /// <summary>
        /// A mail carrying this category is treated as already filed; one test sends such a mail
        /// and expects nothing on the server.
        /// </summary>
        private const string EmailsCategory = "Elroren CRM Emails";
        private readonly CrmFixture _crm;

        public MailTests(CrmFixture crm)
        {
            _crm = crm;
        }

        [Fact]
        public async Task ASentMailIsFiledWithItsAddressesAndAttachment()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var proxy = await _crm.Login("erin", "pw");
            // Pre-creates the address record for the known recipient; a single matching row
            // afterwards shows filing reused it instead of adding a duplicate.
            await new RecordsManager<EmailAddress>(proxy).SetRecord(new EmailAddress(proxy.GetUserId()) { email_address = "known" + tag + "@example.com" });
            var file = Path.Combine(Path.GetTempPath(), "report-" + tag + ".txt");
            File.WriteAllText(file, "quarterly numbers");

            using (var outlook = await RunningAddIn.Start(_crm, "erin", "pw"))
            {
                // Two recipients separated by "; ", one already known to the CRM and one new, with
                // the temp file attached.
                var mail = RunningAddIn.SendMail(outlook.Application, "known" + tag + "@example.com; new" + tag + "@example.com", "Filed " + tag, file);
                // Filing happens in the background, so the category appearing on the mail is the
                // signal that it finished.
                await CrmFixture.Until(() => mail.Categories.Contains(EmailsCategory));

                var email = _crm.Server.Table("Emails").Select("name = 'Filed " + tag + "'").Single();
                Assert.Equal(proxy.GetUserId(), email["assigned_user_id"]);
                Assert.Equal(RunningAddIn.Account, email["from_addr_name"]);
                Assert.Equal(mail.HTMLBody, email["description_html"]);
                // date_sent holds the mail's SentOn converted to UTC in MySQL date format.
                Assert.Equal(mail.SentOn.ToUniversalTime().ToMySqlDateString(), email["date_sent"]);
                // Contains rather than Equal, because to_addrs_names also lists the other
                // recipient.
                Assert.Contains("new" + tag + "@example.com", (string)email["to_addrs_names"]);
                // The CRM id and assigned-user marks on the Outlook item tie it to the new server
                // record.
                Assert.Equal(email["id"], OutlookItemsMarkingHelper.GetCRMIdMark(mail));
                Assert.Equal(proxy.GetUserId(), OutlookItemsMarkingHelper.GetAssignedUserMark(mail));

                Assert.Single(_crm.Server.Table("EmailAddresses").Select("email_address = 'known" + tag + "@example.com'"));
                // Asks GetEntryList for the email's emailaddress relationship, so the linked
                // address records come back with it.
                var related = await new clsSuiteCRMHelper(proxy).GetEntryList("Emails", "emails.id = '" + email["id"] + "'", "", 0, false, new[] { "id" },
                    new object[] { new Dictionary<string, object> { { "name", "emailaddress" }, { "value", new[] { "email_address" } } } });
                // Sorted before comparing, so both the known and the new address must be linked,
                // in any order.
                Assert.Equal(new[] { "known" + tag + "@example.com", "new" + tag + "@example.com" },
                    related.relationship_list[0]["emailaddress"].Select(x => x.NameValues.Single(y => y.name == "email_address").value).OrderBy(x => x));

                // The attachment is stored as a Note whose parent_id is the email's id.
                var note = _crm.Server.Table("Notes").Select("parent_id = '" + email["id"] + "'").Single();
                Assert.Equal(Path.GetFileName(file), note["filename"]);
                // The stored attachment is base64; decoding it must give back the file's text.
                Assert.Equal("quarterly numbers", Encoding.UTF8.GetString(Convert.FromBase64String(_crm.Server.AttachmentOf((string)note["id"]))));
            }
        }

        [Fact]
        public async Task TheBackgroundCheckRunsAPassWhenTheServiceStarts()
        {
            MailItem unfiled = null;
            // The mail is sent from the Start callback, and the test only waits for its category;
            // no explicit refresh is called.
            using (await RunningAddIn.Start(_crm, "erin", "pw", app => unfiled = RunningAddIn.SendMail(app, "f@example.com", "Background " + Guid.NewGuid()), true))
            {
                await CrmFixture.Until(() => unfiled.Categories.Contains(EmailsCategory));
            }
        }

        [Fact]
        public async Task MailIsNotFiledWhenAlreadyCategorisedOrLoggedOut()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var outlook = await RunningAddIn.Start(_crm, "erin", "pw"))
            {
                var categorised = outlook.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts).Items.Add(OlItemType.olMailItem);
                categorised.To = "a@example.com";
                categorised.Subject = "Categorised " + tag;
                // Setting the category before sending makes the add-in treat the mail as already
                // filed.
                categorised.Categories = EmailsCategory;
                categorised.Send();
            }
            // Starting with a null user runs the add-in logged out, so this mail must not be filed
            // either.
            using (var outlook = await RunningAddIn.Start(_crm, null))
            {
                RunningAddIn.SendMail(outlook.Application, "b@example.com", "Logged out " + tag);
            }
            // There is no event to wait for when nothing happens, so a fixed one-second delay is
            // used; LIKE '%tag' matches both subjects, which end with the tag.
            await Task.Delay(1000);
            Assert.Empty(_crm.Server.Table("Emails").Select("name LIKE '%" + tag + "'"));
        }

        [Fact]
        public async Task ARefreshImportsTheMissingCrmEmailAndFilesTheNewMail()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var proxy = await _crm.Login("frank", "pw");
            var crmEmail = new Email(proxy.GetUserId())
            {
                name = "Imported " + tag,
                from_addr_name = RunningAddIn.Account,
                to_addrs_names = "client@example.com",
                description_html = "<p>hello</p>",
                date_sent = "2024-03-01 10:00:00"
            };
            // The email exists only on the server, so it is missing from the Sent folder until a
            // refresh imports it.
            var emailId = (await new RecordsManager<Email>(proxy).SetRecord(crmEmail)).ResultString;
            // Uploads an attachment to the CRM email, which the import must bring into Outlook.
            await new clsSuiteCRMHelper(proxy).UploadAttachment(new clsEmailAttachments { DisplayName = "terms.txt", FileContentInBase64String = Encoding.UTF8.GetBytes("the terms") }, emailId);
            MailItem unfiled = null;

            using (var outlook = await RunningAddIn.Start(_crm, "frank", "pw", app => unfiled = RunningAddIn.SendMail(app, "c@example.com", "Unfiled " + tag)))
            {
                // One refresh both imports the CRM email and files the unfiled mail sent in the
                // Start callback.
                await outlook.AddIn.ProxyObject.MailCheckingService.RefreshCrmEmails();

                var sent = outlook.Folder(OlDefaultFolders.olFolderSentMail).Items.OfType<MailItem>().ToList();
                var imported = sent.Single(x => x.Subject == "Imported " + tag);
                // The server's "2024-03-01 10:00:00" appears as SentOn 10:00 with no shift for
                // this user.
                Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0), imported.SentOn);
                Assert.Equal("client@example.com", imported.To);
                Assert.Equal("<p>hello</p>", imported.HTMLBody);
                Assert.Equal(emailId, OutlookItemsMarkingHelper.GetCRMIdMark(imported));
                // The last-modification mark equals the server's date_modified, recorded at
                // import.
                Assert.Equal(_crm.Server.Table("Emails").Select("id = '" + emailId + "'").Single()["date_modified"], OutlookItemsMarkingHelper.GetLastModificationTimeMark(imported));
                Assert.Contains(EmailsCategory, imported.Categories);
                var attachment = imported.Attachments.OfType<Attachment>().Single();
                Assert.Equal("terms.txt", attachment.FileName);

                Assert.Single(_crm.Server.Table("Emails").Select("name = 'Unfiled " + tag + "'"));
                Assert.Contains(EmailsCategory, unfiled.Categories);

                var panel = outlook.TaskPanes.OfType<Microsoft.Office.Tools.CustomTaskPane>().Single().Control;
                // The notification panel reports one email in each direction for this pass.
                Assert.Equal("1 email was synchronized from ElrorenCRM", panel.Controls.Find("fromCRMLabel", true).Single().Text);
                Assert.Equal("1 email was synchronized to ElrorenCRM", panel.Controls.Find("toCRMLabel", true).Single().Text);
                // The refresh stores the time of the last sent-items sync, which must be within
                // the last five minutes.
                Assert.True(outlook.AddIn.ProxyObject.CrmUserSession.Preferences.Get(PublicPreferencesKeys.LastSentItemsSynchronizationAt, DateTime.MinValue) > DateTime.Now.AddMinutes(-5));
            }
        }

        [Fact]
        public async Task CancellingARefreshStopsItBeforeAnythingIsImported()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var proxy = await _crm.Login("gina", "pw");
            await new RecordsManager<Email>(proxy).SetRecord(new Email(proxy.GetUserId()) { name = "Never " + tag, from_addr_name = RunningAddIn.Account, date_sent = "2024-03-01 10:00:00" });

            using (var outlook = await RunningAddIn.Start(_crm, "gina", "pw"))
            {
                var service = outlook.AddIn.ProxyObject.MailCheckingService;
                var panel = (ItemsSynchronizationNotificationPanel)service.Notifier;
                SynchronizationResult result = null;
                // Cancels on the first progress report, before any email has been imported.
                service.MailSyncProgressChanged += (s, e) => panel.Cancel();
                service.MailSyncFinished += (s, e) => result = e.SynchronizationResult;

                await service.RefreshCrmEmails();

                // The finished event reports an unfinished pass, and the service has stopped.
                Assert.False(result.Done);
                Assert.False(service.IsStarted);
                Assert.DoesNotContain(outlook.Folder(OlDefaultFolders.olFolderSentMail).Items.OfType<MailItem>(), x => x.Subject == "Never " + tag);
            }
        }

        [Fact]
        public async Task StoppingTheServiceDuringAPassLeavesItRunningUntilItEndsOnce()
        {
            using (var outlook = await RunningAddIn.Start(_crm, "gina", "pw"))
            {
                var service = outlook.AddIn.ProxyObject.MailCheckingService;
                var startedAfterStop = false;
                var finished = 0;
                service.MailSyncProgressChanged += (s, e) =>
                {
                    // Disposing from inside the pass does not stop it at once: IsStarted is still
                    // true right after Dispose.
                    service.Dispose();
                    startedAfterStop = service.IsStarted;
                };
                service.MailSyncFinished += (s, e) => finished++;

                await service.RefreshCrmEmails();

                Assert.True(startedAfterStop);
                // The finished event is raised exactly once, and only after it does the service
                // report itself stopped.
                Assert.Equal(1, finished);
                Assert.False(service.IsStarted);
            }
        }

        [Fact]
        public async Task WithTheLastSyncOptionOnlyMailSentSinceThatDayIsFiled()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var proxy = await _crm.Login("hugo", "pw");
            // The last sync is set to three days ago, so only mail sent since then should be
            // filed.
            proxy.CrmUserSession.Preferences.Set(PublicPreferencesKeys.LastSentItemsSynchronizationAt, DateTime.Now.AddDays(-3));
            // The setting is process-wide, so the finally block switches it back off for later
            // tests.
            Settings.Default.SyncSentEmailsAfterLastSync = true;
            try
            {
                using (var outlook = await RunningAddIn.Start(_crm, "hugo", "pw", app =>
                {
                    var old = RunningAddIn.SendMail(app, "d@example.com", "Old " + tag);
                    // Sets a MAPI date property on the old mail to ten days ago, which is before
                    // the three-day-old last sync.
                    old.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x00390040", DateTime.Now.AddDays(-10));
                    RunningAddIn.SendMail(app, "d@example.com", "Recent " + tag);
                }))
                {
                    await outlook.AddIn.ProxyObject.MailCheckingService.RefreshCrmEmails();
                }
            }
            finally
            {
                Settings.Default.SyncSentEmailsAfterLastSync = false;
            }

            // Only the recent mail reaches the CRM; the backdated one is skipped.
            Assert.Single(_crm.Server.Table("Emails").Select("name = 'Recent " + tag + "'"));
            Assert.Empty(_crm.Server.Table("Emails").Select("name = 'Old " + tag + "'"));
        }
    }
}
