/*
 * Drives a running Outlook add-in against the shared CRM fixture. One test checks that saved items
 * get CRM categories, folder moves and modification marks. The other checks that logging in or out
 * through the settings form changes the live session and the saved settings.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElveRen.Forms;
using ElveRen.OutlookOriented;
using Microsoft.Office.Interop.Outlook;
using SolmeDor.Configs;
using SuiteCRMClient;
using Utils;
using Xunit;

namespace ElveRen.Tests
{
    /// <summary>
    /// xUnit runs every test in the "CRM" collection one at a time and passes each the single
    /// shared CrmFixture through the constructor.
    /// </summary>
    [Collection("CRM")]
    public class TrackingAndSettingsTests
    {
        private readonly CrmFixture _crm;

        public TrackingAndSettingsTests(CrmFixture crm)
        {
            _crm = crm;
        }

        /// <summary>
        /// The settings form with its messages kept instead of shown.
        /// </summary>
        private class SettingsForm : frmSettings
        {
            public SettingsForm(CRMUsersession crmUserSession) : base(crmUserSession)
            {
            }

            public string Told { get; private set; }

            public void Type(string url, string user, string password)
            {
                // Searches nested controls too; Single throws if a name matches no control or more
                // than one, so a renamed field fails the test at once.
                Controls.Find("txtUrl", true).Single().Text = url;
                Controls.Find("txtUserName", true).Single().Text = user;
                Controls.Find("txtPassword", true).Single().Text = password;
            }

            /// <summary>
            /// Replaces the base message display so the test reads the text from Told without a
            /// dialog blocking it; each call overwrites the previous text.
            /// </summary>
            protected override void ShowMessage(string text)
            {
                Told = text;
            }
        }

        [Fact]
        public async Task NewAndChangedItemsAreCategorisedMarkedAndMoved()
        {
            using (var outlook = await RunningAddIn.Start(_crm))
            {
                AppointmentItem meeting = outlook.Folder(OlDefaultFolders.olFolderCalendar).Items.Add(OlItemType.olAppointmentItem);
                meeting.Subject = "Review";
                meeting.Save();
                // Set after the meeting is saved, so the meeting is expected to be categorised
                // while the appointment saved next is expected to stay without a category.
                outlook.AddIn.ProxyObject.ItemAdding = true;
                AppointmentItem ownItem = outlook.Folder(OlDefaultFolders.olFolderCalendar).Items.Add(OlItemType.olAppointmentItem);
                ownItem.Save();
                TaskItem task = outlook.Folder(OlDefaultFolders.olFolderTasks).Items.Add(OlItemType.olTaskItem);
                task.Subject = "Call back";
                // Giving the task the Tasks category is what the assertions below expect to move
                // it from the default task folder into the CRM tasks folder.
                task.Categories = CrmCategoriesConfig.ModuleToCategory[CrmModulesConfig.Tasks.Plural];
                task.Save();
                ContactItem contact = outlook.Folder(OlDefaultFolders.olFolderContacts, CRMFoldersNamesConfig.ElrorenContacts).Items.Add(OlItemType.olContactItem);
                contact.LastName = "Lovelace";
                contact.Save();
                // Saved a second time so the contact changes after its creation; the mark must
                // then match the newer modification time.
                contact.JobTitle = "Analyst";
                contact.Save();

                Assert.Equal(CrmCategoriesConfig.ModuleToCategory[CrmModulesConfig.Meetings.Plural], meeting.Categories);
                Assert.Equal("", ownItem.Categories);
                Assert.Contains(outlook.Folder(OlDefaultFolders.olFolderTasks, CRMFoldersNamesConfig.ElrorenTasks).Items.OfType<TaskItem>(), x => x.Subject == "Call back");
                Assert.DoesNotContain(outlook.Folder(OlDefaultFolders.olFolderTasks).Items.OfType<TaskItem>(), x => x.Subject == "Call back");
                // The mark is stored as text, so the expected value is the modification time
                // formatted with ToMySqlDateString.
                Assert.Equal(contact.LastModificationTime.ToMySqlDateString(), OutlookItemsMarkingHelper.GetLastModificationTimeMark(contact));
            }
        }

        [Fact]
        public async Task LoggingInFromTheSettingsFormIsSavedAndTakesEffectAtOnce()
        {
            using (var outlook = await RunningAddIn.Start(_crm, null))
            {
                var form = new SettingsForm(outlook.AddIn.ProxyObject.CrmUserSession);
                form.Type(_crm.Url, "", "pw");
                await form.Login();
                // An empty user name is refused with the same message as a wrong password.
                Assert.Equal(Errors.YouMustSpecifyAValidUsernameAndPassword, form.Told);

                form.Type(_crm.Url, "erin", "wrong");
                await form.Login();
                Assert.Equal(Errors.YouMustSpecifyAValidUsernameAndPassword, form.Told);
                Assert.False(outlook.AddIn.ProxyObject.CrmUserSession.IsActive());

                form.Type(_crm.Url, "erin", "pw");
                await form.Login();
                Assert.True(outlook.AddIn.ProxyObject.CrmUserSession.IsActive());
                Assert.Equal("erin", new SettingsProvider().GetSettings().UserName);

                var mail = RunningAddIn.SendMail(outlook.Application, "e@example.com", "After login " + form.GetHashCode());
                // A mail sent after login being categorised shows the new session is used at once,
                // without restarting the add-in.
                await CrmFixture.Until(() => mail.Categories.Contains("Elroren CRM Emails"));

                await form.Logout();
                Assert.False(outlook.AddIn.ProxyObject.CrmUserSession.IsActive());
            }
        }
    }
}
