using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElveRen.OutlookOriented;
using ContactItem = Microsoft.Office.Interop.Outlook.ContactItem;
using OlDefaultFolders = Microsoft.Office.Interop.Outlook.OlDefaultFolders;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Containers;
using SyriBex.Entities.CRM;
using SyriBex.RESTObjects;
using VelteNor.Forms;
using VelteNor.Forms.Creating;
using Xunit;

namespace ElveRen.Tests
{
    /// <summary>
    /// The "CRM" collection shares one CrmFixture server with the other test classes, so rows
    /// written here remain visible to them; unique tags keep lookups from matching another test's
    /// rows.
    /// </summary>
    [Collection("CRM")]
    public class CreateTests
    {
        private readonly CrmFixture _crm;

        public CreateTests(CrmFixture crm)
        {
            _crm = crm;
        }

        /// <summary>
        /// Keeps ShowMessage texts in a list instead of showing a dialog, so a refused save does
        /// not block on a message box and its exact text can be asserted.
        /// </summary>
        private class QuietBugForm : frmCreateBug
        {
            public readonly List<string> Messages = new List<string>();
            public QuietBugForm(CRMProxy proxy) : base(proxy) { }
            protected override void ShowMessage(string message) { Messages.Add(message); }
        }

        /// <summary>
        /// Any message becomes an exception; ShowAndPlay catches it in the Shown handler and
        /// rethrows it after the form closes, so the contact test fails on any message at all.
        /// </summary>
        private class QuietContactForm : frmCreateContact
        {
            public QuietContactForm(CRMProxy proxy) : base(proxy) { }
            protected override void ShowMessage(string message) { throw new InvalidOperationException(message); }
        }

        /// <summary>
        /// Records messages like the bug form, so the case tests can assert both an empty list and
        /// the exact refusal text.
        /// </summary>
        private class QuietCaseForm : frmCreateCase
        {
            public readonly List<string> Messages = new List<string>();
            public QuietCaseForm(CRMProxy proxy) : base(proxy) { }
            protected override void ShowMessage(string message) { Messages.Add(message); }
        }

        /// <summary>
        /// Runs continuations on the form's thread; Mono's WindowsFormsSynchronizationContext
        /// posts to the first thread that made one, and each test may run on another.
        /// </summary>
        internal class FormContext : SynchronizationContext
        {
            /// <summary>
            /// The form whose message loop receives every posted continuation.
            /// </summary>
            private readonly Control _form;
            public FormContext(Control form) { _form = form; }
            /// <summary>
            /// BeginInvoke queues the callback on the form's loop, which needs the form's handle;
            /// that exists once ShowWithResult has shown it. Send is not overridden, so a sent
            /// callback still runs inline on the caller.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state) { _form.BeginInvoke(callback, state); }
        }

        /// <summary>
        /// Controls.Find searches all descendants; Single throws when no control or more than one
        /// has the name, and the cast throws when the type differs.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Shows the form modally as OutlookView does and plays the user once it is shown; every
        /// window the user leaves open is closed then, so no test waits on one.
        /// </summary>
        private static OperationResultContainer ShowAndPlay(CreationForm form, Func<Task> user)
        {
            // Saved so the finally block can restore it; otherwise later code on this thread would
            // keep posting to a closed form.
            var context = SynchronizationContext.Current;
            // Must be installed before ShowWithResult, so the awaits in the Shown handler capture
            // FormContext and resume on the form's thread.
            SynchronizationContext.SetSynchronizationContext(new FormContext(form));
            Exception error = null;
            // The handler is async void, so failures from the user's steps are caught into error
            // instead of being thrown into the message loop.
            form.Shown += async (sender, args) =>
            {
                try { await user(); }
                catch (Exception exception) { error = exception; }
                // ToList snapshots OpenForms because closing forms changes it; Reverse closes the
                // latest-opened windows, such as a dialog left open, before the forms under them.
                foreach (var open in Application.OpenForms.Cast<Form>().Reverse().ToList())
                {
                    // Forms whose DialogResult is already set are ending on their own; closing the
                    // rest ends the modal loop that ShowWithResult is waiting in.
                    if (open.DialogResult == DialogResult.None) open.Close();
                }
            };
            try
            {
                // Blocks in the modal loop until the form closes; the Shown handler and all its
                // continuations run inside this call.
                var result = form.ShowWithResult();
                // Rethrows with its original stack trace, so a failed assertion inside the user's
                // steps fails the test.
                if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
                return result;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        [Fact]
        public async Task ABugPrefilledFromTheMailIsCreatedForTheUserAndReported()
        {
            var proxy = await _crm.Login();
            // Format "N" gives 32 hex digits with no hyphens or quotes, so the subject is unique
            // and safe inside the quoted Select filter.
            var subject = "Printer on fire " + Guid.NewGuid().ToString("N");
            var form = new QuietBugForm(proxy);
            var done = new List<EntitySendingDoneEventArgs>();
            form.EntitySendingDone += (sender, args) => done.Add(args);
            // Set before showing, so the form fills in the name and description from the mail; the
            // assertions below expect the subject as the name and the body as the description.
            form.EmailInfoContainer = new EmailInfoContainer { Subject = subject, Body = "It smokes." };

            var result = ShowAndPlay(form, async () =>
            {
                Find<ComboBox>(form, "cmbPriority").SelectedItem = "Low";
                Find<ComboBox>(form, "cmbSource").SelectedItem = "Email";
                await form.Save();
            });

            Assert.Empty(form.Messages);
            // Single fails both when the bug is missing and when more than one row carries this
            // subject.
            var row = _crm.Server.Table("Bugs").Select("name = '" + subject + "'").Single();
            Assert.Equal(row["id"], result.ResultString);
            Assert.Equal("It smokes.", row["description"]);
            Assert.Equal("Low", row["priority"]);
            Assert.Equal("Email", row["source"]);
            // "Defect" was never chosen in the steps, so it comes from the form's own default.
            Assert.Equal("Defect", row["type"]);
            Assert.Equal(proxy.GetUserId(), row["assigned_user_id"]);
            // Without this check, an empty user id on both sides would let the assigned_user_id
            // assertion pass trivially.
            Assert.NotEqual("", proxy.GetUserId());
            // IsType both checks that the event carried a Bug and returns it typed for the id
            // check.
            var sent = Assert.IsType<Bug>(done.Single().Entity);
            Assert.Equal(result.ResultString, done.Single().Id);
            Assert.Equal(result.ResultString, sent.id);
        }

        [Fact]
        public async Task AContactCreatedFromTheMailAlsoAppearsInOutlookForAUserWestOfUtc()
        {
            var address = "grace" + Guid.NewGuid().ToString("N") + "@example.com";
            // Walt's user has a time-zone offset of minus five hours in the fixture; disposing the
            // running add-in at the end of the using block shuts it down before the next test.
            using (var outlook = await RunningAddIn.Start(_crm, "walt", "pw"))
            {
                var proxyObject = outlook.AddIn.ProxyObject;
                var form = new QuietContactForm(proxyObject.CrmUserSession.CrmProxy);
                // Passing each saved entity to HostItemUpdatingService copies the new contact into
                // Outlook, which the folder lookup below depends on.
                form.EntitySendingDone += (sender, args) => proxyObject.HostItemUpdatingService.SetOutlookItemFromResult(args.Entity, args.Id);
                form.EmailInfoContainer = new EmailInfoContainer { SenderName = "Grace Hopper", SenderAddress = address };

                // The only user step is Save; the lambda returns its Task, so ShowAndPlay awaits
                // it.
                var result = ShowAndPlay(form, () => form.Save());

                // Looks the contact up by its unique address in the add-in's contacts folder;
                // Single fails on a duplicate as well as on a missing contact.
                var contact = outlook.Folder(OlDefaultFolders.olFolderContacts, CRMFoldersNamesConfig.ElrorenContacts).Items.OfType<ContactItem>().Single(x => x.Email1Address == address);
                Assert.Equal("Hopper", contact.LastName);
                // The CRM id mark on the Outlook item must equal the id the form returned, linking
                // the two records.
                Assert.Equal(result.ResultString, OutlookItemsMarkingHelper.GetCRMIdMark(contact));
                Assert.Equal(CrmCategoriesConfig.ModuleToCategory[CrmModulesConfig.Contacts.Plural], contact.Categories);
                Assert.Equal("Hopper", _crm.Server.Table("Contacts").Select("id = '" + result.ResultString + "'").Single()["last_name"]);
            }
        }

        [Fact]
        public async Task TheAccountPickedForACaseGoesIntoItsAccountId()
        {
            var proxy = await _crm.Login();
            var tag = "Orbit" + Guid.NewGuid().ToString("N");
            var accounts = new RecordsManager<Account>(proxy);
            // Two accounts share the tag, so the search lists both and the test can check that
            // only the picked one is stored.
            await accounts.SetRecord(new Account(proxy.GetUserId()) { name = tag + " A" });
            var chosenId = (await accounts.SetRecord(new Account(proxy.GetUserId()) { name = tag + " B" })).ResultString;
            var form = new QuietCaseForm(proxy);
            // Looked up before showing, so both the typing step and the Until check below read the
            // same control.
            var txtAccount = Find<TextBox>(form, "txtAccount");

            var result = ShowAndPlay(form, async () =>
            {
                Find<TextBox>(form, "txtName").Text = "Orbit decays";
                txtAccount.Text = tag;
                Find<Button>(form, "btnSelectAccount").PerformClick();
                frmSelectAccount dialog = null;
                // Polls OpenForms through Until, which yields between checks so the message loop
                // can bring up the dialog.
                await CrmFixture.Until(() => (dialog = Application.OpenForms.OfType<frmSelectAccount>().FirstOrDefault()) != null);
                var list = Find<ListBox>(dialog, "lstAccounts");
                // Compares display texts after sorting, so the order in which the dialog lists the
                // accounts does not matter.
                Assert.Equal(new[] { tag + " A", tag + " B" }, list.Items.Cast<object>().Select(list.GetItemText).OrderBy(x => x));
                // An eNameValue's value holds the account name here; the item for account B is
                // selected.
                list.SelectedItem = list.Items.Cast<eNameValue>().Single(x => x.value == tag + " B");
                Find<Button>(dialog, "btnOK").PerformClick();
                // Waits for the picked name to reach the text box before saving, since the case
                // takes its account from that choice.
                await CrmFixture.Until(() => txtAccount.Text == tag + " B");
                await form.Save();
            });

            Assert.Empty(form.Messages);
            var row = _crm.Server.Table("Cases").Select("id = '" + result.ResultString + "'").Single();
            // The stored account_id is B's id even though the typed tag matches both accounts.
            Assert.Equal(chosenId, row["account_id"]);
            Assert.Equal(tag + " B", row["account_name"]);
        }

        [Fact]
        public async Task ACaseWithoutAnAccountIsRefusedAndNotSent()
        {
            var proxy = await _crm.Login();
            var subject = "No account " + Guid.NewGuid().ToString("N");
            var form = new QuietCaseForm(proxy);
            var sent = 0;
            form.EntitySendingDone += (sender, args) => sent++;

            var result = ShowAndPlay(form, async () =>
            {
                Find<TextBox>(form, "txtName").Text = subject;
                // Text typed into the account box without picking an account through the dialog is
                // not enough to save.
                Find<TextBox>(form, "txtAccount").Text = "Typed but not picked";
                // Save reports the refusal by returning false; the form then stays open until
                // ShowAndPlay closes it.
                Assert.False(await form.Save());
            });

            // A form closed without a successful save yields an empty ResultString, not null.
            Assert.Equal("", result.ResultString);
            // Exactly one message is shown, and it is the configured not-enough-information text.
            Assert.Equal(new[] { MessagesConfig.NotEnoughInformationAboutRecord }, form.Messages);
            Assert.Equal(0, sent);
            Assert.Empty(_crm.Server.Table("Cases").Select("name = '" + subject + "'"));
        }
    }
}
