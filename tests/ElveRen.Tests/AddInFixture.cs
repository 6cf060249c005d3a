using System;
using System.Linq;
using System.Threading.Tasks;
using ElveRen.Properties;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;

namespace ElveRen.Tests
{
    /// <summary>
    /// Starts the add-in in a fresh stand-in mailbox the way the mail client does, with the CRM
    /// login saved in its settings (none when user is null).
    /// </summary>
    public sealed class RunningAddIn : IDisposable
    {
        public const string Account = "user@example.com";

        private RunningAddIn()
        {
        }

        public Application Application { get; private set; }
        public CustomTaskPaneCollection TaskPanes { get; private set; }
        public ThisAddIn AddIn { get; private set; }

        public static async Task<RunningAddIn> Start(CrmFixture crm, string user = "alice", string password = "secret", Action<Application> before = null, bool checkSentMail = false)
        {
            // This is written before the add-in exists, so Startup reads this test's choice on
            // checking sent mail.
            Settings.Default.SyncSentEmails = checkSentMail;
            var settings = new clsSettings { CrmUrl = user == null ? "" : crm.Url, UserName = user ?? "", Password = password ?? "" };
            settings.Save();
            var running = new RunningAddIn { Application = new Application(Account), TaskPanes = new CustomTaskPaneCollection() };
            // This runs before the add-in is built, so whatever it puts into the mailbox is
            // already there at Startup.
            before?.Invoke(running.Application);
            running.AddIn = new ThisAddIn(running.Application, running.TaskPanes);
            await running.AddIn.Startup();
            return running;
        }

        public MAPIFolder Folder(OlDefaultFolders folder, string subfolder = null)
        {
            var parent = Application.Session.GetDefaultFolder(folder);
            // Single throws unless exactly one direct subfolder has that name.
            return subfolder == null ? parent : parent.Folders.OfType<MAPIFolder>().Single(x => x.Name == subfolder);
        }

        /// <summary>
        /// A mail written in Drafts and sent, as the user would; it lands in Sent Items.
        /// </summary>
        public static MailItem SendMail(Application application, string to, string subject, string attachment = null)
        {
            MailItem mail = application.Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts).Items.Add(OlItemType.olMailItem);
            mail.To = to;
            mail.Subject = subject;
            // The HTML body is only the subject, so "Hi" gives <html><body>Hi</body></html>.
            mail.HTMLBody = "<html><body>" + subject + "</body></html>";
            if (attachment != null)
            {
                mail.Attachments.Add(attachment);
            }
            mail.Send();
            return mail;
        }

        public void Dispose()
        {
            Application.RaiseQuit();
            AddIn.Shutdown();
        }
    }
}
