/*
 * Tests filing Outlook mail in the CRM end to end. Each test tags its CRM records and mail
 * subjects with a random string and starts the add-in against the shared CRM fixture. It then
 * drives the archive or record info form and checks the CRM's tables and relationships, and the
 * mail's category and CRM id mark. Searching by the tag keeps the form's records list to the
 * test's own rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElveRen.OutlookOriented;
using Microsoft.Office.Interop.Outlook;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Entities.CRM;
using VelteNor.Forms;
using Xunit;
using Account = SyriBex.Entities.CRM.Account;

namespace ElveRen.Tests
{
    /// <summary>
    /// Tests in this xUnit collection share one CrmFixture and never run in parallel with each
    /// other.
    /// </summary>
    [Collection("CRM")]
    public class ArchiveTests
    {
        /// <summary>
        /// The category each test expects on a mail once it is filed.
        /// </summary>
        private const string EmailsCategory = "Elroren CRM Emails";
        private readonly CrmFixture _crm;

        public ArchiveTests(CrmFixture crm)
        {
            _crm = crm;
        }

        /// <summary>
        /// The archive form with its messages kept instead of shown.
        /// </summary>
        private class ArchiveForm : frmArchive
        {
            public string Told { get; private set; }

            protected override void ShowMessage(string text)
            {
                Told = text;
            }
        }

        [Fact]
        public async Task ArchivingFilesTheSelectedMailAgainstTheTickedRecords()
        {
            // The tag is eight hex characters of a new GUID, such as 3f2a9c1b, so a name like
            // 3f2a9c1bArcher belongs to this run alone.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var proxy = await _crm.Login();
            // ResultString is taken as the new record's id and is compared below with the email's
            // relationships.
            var contactId = (await new RecordsManager<Contact>(proxy).SetRecord(new Contact(proxy.GetUserId()) { first_name = "Ada", last_name = tag + "Archer" })).ResultString;
            var accountId = (await new RecordsManager<Account>(proxy).SetRecord(new Account(proxy.GetUserId()) { name = tag + " Traders" })).ResultString;
            var file = Path.Combine(Path.GetTempPath(), "offer-" + tag + ".txt");
            File.WriteAllText(file, "the offer");

            using (var outlook = await RunningAddIn.Start(_crm))
            using (var form = new ArchiveForm())
            {
                MailItem mail = outlook.Folder(OlDefaultFolders.olFolderInbox).Items.Add(OlItemType.olMailItem);
                mail.To = RunningAddIn.Account;
                mail.Subject = "Archived " + tag;
                mail.HTMLBody = "<p>an offer</p>";
                mail.Attachments.Add(file);
                mail.Save();
                form.Controls.Find("txtSearch", true).Single().Text = tag;
                await form.Search();

                // The first Archive runs with no record ticked. It must give a message, and the
                // Single lookup on Emails below also shows that it filed nothing.
                outlook.Application.ActiveExplorer().AddToSelection(mail);
                await form.Archive();
                Assert.NotNull(form.Told);
                // This ticks every record the search found, which the tag limits to this test's
                // contact and account.
                foreach (ListViewItem record in ((ListView)form.Controls.Find("lvRecords", true).Single()).Items)
                {
                    record.Checked = true;
                }
                await form.Archive();

                // Single fails if the mail was filed twice or not at all.
                var email = _crm.Server.Table("Emails").Select("name = 'Archived " + tag + "'").Single();
                // Asks the CRM for this one email together with the ids of its linked contacts and
                // accounts; relationship_list[0] holds that entry's links.
                var related = await new clsSuiteCRMHelper(proxy).GetEntryList("Emails", "emails.id = '" + email["id"] + "'", "", 0, false, new[] { "id" },
                    new object[] { new Dictionary<string, object> { { "name", "contacts" }, { "value", new[] { "id" } } }, new Dictionary<string, object> { { "name", "accounts" }, { "value", new[] { "id" } } } });
                Assert.Equal(contactId, related.relationship_list[0]["contacts"].Single().id);
                Assert.Equal(accountId, related.relationship_list[0]["accounts"].Single().id);
                // The attachment is stored as a Note whose parent is the email. Its Base64 content
                // must decode back to the text written to the file.
                var note = _crm.Server.Table("Notes").Select("parent_id = '" + email["id"] + "'").Single();
                Assert.Equal("the offer", Encoding.UTF8.GetString(Convert.FromBase64String(_crm.Server.AttachmentOf((string)note["id"]))));
                Assert.Contains(EmailsCategory, mail.Categories);
                Assert.Equal(email["id"], OutlookItemsMarkingHelper.GetCRMIdMark(mail));
            }
        }

        [Fact]
        public async Task ArchivingAFiledMailLinksItsCrmEmailInsteadOfFilingItAgain()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var proxy = await _crm.Login();
            var accountId = (await new RecordsManager<Account>(proxy).SetRecord(new Account(proxy.GetUserId()) { name = tag + " Widgets" })).ResultString;

            using (var outlook = await RunningAddIn.Start(_crm))
            using (var form = new ArchiveForm())
            {
                // Sending alone gets the mail filed, and Until waits for its category before the
                // test goes on.
                var mail = RunningAddIn.SendMail(outlook.Application, "b@example.com", "Filed " + tag);
                await CrmFixture.Until(() => mail.Categories.Contains(EmailsCategory));
                form.Controls.Find("txtSearch", true).Single().Text = tag;
                await form.Search();
                ((ListView)form.Controls.Find("lvRecords", true).Single()).Items[0].Checked = true;
                outlook.Application.ActiveExplorer().AddToSelection(mail);
                await form.Archive();

                // There is still one email with this subject, so archiving again linked the
                // account to the filed email instead of adding a second one.
                var email = Assert.Single(_crm.Server.Table("Emails").Select("name = 'Filed " + tag + "'"));
                var related = await new clsSuiteCRMHelper(proxy).GetEntryList("Emails", "emails.id = '" + email["id"] + "'", "", 0, false, new[] { "id" },
                    new object[] { new Dictionary<string, object> { { "name", "accounts" }, { "value", new[] { "id" } } } });
                Assert.Equal(accountId, related.relationship_list[0]["accounts"].Single().id);
                Assert.Equal(email["id"], OutlookItemsMarkingHelper.GetCRMIdMark(mail));
            }
        }

        [Fact]
        public async Task RecordInfoShowsTheMarksOfAFiledMailAndSaysSoForAPlainOne()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var outlook = await RunningAddIn.Start(_crm))
            {
                var filed = RunningAddIn.SendMail(outlook.Application, "a@example.com", "Info " + tag);
                await CrmFixture.Until(() => filed.Categories.Contains(EmailsCategory));
                // This draft is saved but never sent or archived, so it has nothing for the record
                // info to show.
                MailItem plain = outlook.Folder(OlDefaultFolders.olFolderDrafts).Items.Add(OlItemType.olMailItem);
                plain.Save();

                outlook.Application.ActiveExplorer().AddToSelection(filed);
                var filedInfo = showRecordInfo();
                // The selection is cleared first so the second read sees only the plain mail.
                outlook.Application.ActiveExplorer().ClearSelection();
                outlook.Application.ActiveExplorer().AddToSelection(plain);
                var plainInfo = showRecordInfo();

                Assert.Contains("CRM id: " + _crm.Server.Table("Emails").Select("name = 'Info " + tag + "'").Single()["id"], filedInfo);
                Assert.Contains("Module: Emails", filedInfo);
                Assert.Contains("Assigned user id: " + _crm.UserId("alice"), filedInfo);
                Assert.Contains("Assigned user name: alice", filedInfo);
                // A mail that was never filed gets only the fixed not-enough-information message.
                Assert.Equal(MessagesConfig.NotEnoughInformationAboutRecord, plainInfo);
            }
        }

        /// <summary>
        /// Opens the record info form as the item context menu does, without waiting on it.
        /// </summary>
        private static string showRecordInfo()
        {
            using (var form = new frmRecordInfo())
            {
                // Load runs during Show, so the container comes from the explorer's selection at
                // that moment. lblInfo is read once Show returns, and the using closes the form.
                form.Load += (s, a) => form.RecordInfoContainer = OutlookItemsInterpretator.GetCurrentRecordInfoContainer();
                form.Show();
                return form.Controls.Find("lblInfo", true).Single().Text;
            }
        }
    }
}
