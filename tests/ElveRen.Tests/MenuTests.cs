/*
 * Checks the add-in's "ElrorenCRM" menu on the explorer menu bar and its item context menu. Each
 * test starts Outlook with the add-in through RunningAddIn against the shared CrmFixture. The
 * helpers turn a popup into its controls in menu order, find the single "ElrorenCRM" popup and
 * pick one control by caption, so the tests can compare captions in order and read Enabled flags.
 * The refresh tests send a mail during start, press "Refresh sent mail" and poll until that mail
 * carries the "Elroren CRM Emails" category.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Office.Core;
using ElveRen.Forms;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace ElveRen.Tests
{
    /// <summary>
    /// The "CRM" collection gives this class the collection's CrmFixture and keeps its tests from
    /// running in parallel with the other classes of that collection.
    /// </summary>
    [Collection("CRM")]
    public class MenuTests
    {
        private readonly CrmFixture _crm;

        public MenuTests(CrmFixture crm)
        {
            _crm = crm;
        }

        /// <summary>
        /// The list keeps the popup's own order, which the Assert.Equal checks on caption sequences
        /// rely on; OfType drops anything that is not a CommandBarControl.
        /// </summary>
        private static List<CommandBarControl> controls(CommandBarPopup popup)
        {
            return ((CommandBarControlsObject)popup.Controls).OfType<CommandBarControl>().ToList();
        }

        private static List<CommandBarControl> menu(RunningAddIn outlook)
        {
            // Single throws when the popup is missing or was added twice, so a menu built twice
            // fails every test that reads it.
            return controls(outlook.Application.ActiveExplorer().CommandBars.MenuBar.Controls.OfType<CommandBarPopup>().Single(x => x.Caption == "ElrorenCRM"));
        }

        private static CommandBarControl entry(List<CommandBarControl> controls, string caption)
        {
            return controls.Single(x => x.Caption == caption);
        }

        [Fact]
        public async Task TheMenuIsBuiltWithTheButtonsTheUsersRightsAllow()
        {
            // For bob the menu shows six entries in this order and Synchronize is enabled; of the
            // nine Add entries, only Contact is enabled.
            using (var outlook = await RunningAddIn.Start(_crm, "bob", "pw"))
            {
                var items = menu(outlook);
                Assert.Equal(new[] { "Archive", "Synchronize", "Refresh sent mail", "Settings", "About", "Add" }, items.Select(x => x.Caption));
                Assert.True(entry(items, "Synchronize").Enabled);
                var add = controls((CommandBarPopup)entry(items, "Add"));
                Assert.Equal(9, add.Count);
                Assert.Equal(new[] { "Contact" }, add.Where(x => x.Enabled).Select(x => x.Caption));
            }
            // Started with a null user, the menu still holds the same entries (entry would throw
            // otherwise), but Archive, Synchronize and each Add entry are disabled.
            using (var outlook = await RunningAddIn.Start(_crm, null))
            {
                var items = menu(outlook);
                Assert.False(entry(items, "Archive").Enabled);
                Assert.False(entry(items, "Synchronize").Enabled);
                Assert.All(controls((CommandBarPopup)entry(items, "Add")), x => Assert.False(x.Enabled));
            }
        }

        [Fact]
        public async Task TheRefreshButtonStartsAPass()
        {
            MailItem unfiled = null;
            // The callback given to Start sends the mail and keeps it in unfiled, which the wait
            // below watches.
            using (var outlook = await RunningAddIn.Start(_crm, "erin", "pw", app => unfiled = RunningAddIn.SendMail(app, "g@example.com", "Refresh button")))
            {
                ((CommandBarButton)entry(menu(outlook), "Refresh sent mail")).Execute();

                await CrmFixture.Until(() => unfiled.Categories.Contains("Elroren CRM Emails"));
                // Besides filing the mail, the pass must leave exactly one custom task pane, and
                // that pane must be visible.
                Assert.True(outlook.TaskPanes.OfType<Microsoft.Office.Tools.CustomTaskPane>().Single().Visible);
            }
        }

        /// <summary>
        /// Logged out, the button opens the settings; the login typed there rebuilds the add-in,
        /// and the refresh then runs on the rebuilt proxy object and shows its pane.
        /// </summary>
        [Fact]
        public async Task ARefreshAskedForLoggedOutRunsAfterTheLoginInTheSettings()
        {
            MailItem unfiled = null;
            using (var outlook = await RunningAddIn.Start(_crm, null, null, app => unfiled = RunningAddIn.SendMail(app, "k@example.com", "Refresh after login")))
            {
                // Kept so the finally block can restore the context that the handler replaces.
                var context = SynchronizationContext.Current;
                System.EventHandler play = null;
                // Runs on each Application.Idle tick and does nothing until a settings form is
                // open. It then unsubscribes itself so the form is filled once, installs a
                // CreateTests.FormContext for the form, types the URL and erin's credentials,
                // awaits Login and only then clicks OK.
                play = async (sender, args) =>
                {
                    var form = System.Windows.Forms.Application.OpenForms.OfType<frmSettings>().FirstOrDefault();
                    if (form == null) return;
                    System.Windows.Forms.Application.Idle -= play;
                    SynchronizationContext.SetSynchronizationContext(new CreateTests.FormContext(form));
                    form.Controls.Find("txtUrl", true).Single().Text = _crm.Url;
                    form.Controls.Find("txtUserName", true).Single().Text = "erin";
                    form.Controls.Find("txtPassword", true).Single().Text = "pw";
                    await form.Login();
                    ((System.Windows.Forms.Button)form.Controls.Find("btnOk", true).Single()).PerformClick();
                };
                // Subscribed before Execute so the handler is already listening when the button
                // opens the settings form.
                System.Windows.Forms.Application.Idle += play;
                try
                {
                    ((CommandBarButton)entry(menu(outlook), "Refresh sent mail")).Execute();
                }
                finally
                {
                    // Runs even if Execute throws or no form opened, so neither the handler nor
                    // the swapped context carries into later tests.
                    System.Windows.Forms.Application.Idle -= play;
                    SynchronizationContext.SetSynchronizationContext(context);
                }

                await CrmFixture.Until(() => unfiled.Categories.Contains("Elroren CRM Emails"));
                // Single fails if no pane or several panes are visible. Assert.Same then checks
                // that the shown control is the notifier of the ProxyObject the add-in holds now.
                var pane = outlook.TaskPanes.OfType<Microsoft.Office.Tools.CustomTaskPane>().Single(x => x.Visible);
                Assert.Same(outlook.AddIn.ProxyObject.MailCheckingService.Notifier, pane.Control);
            }
        }

        [Fact]
        public async Task ARestrictedActionRunsWithoutItsAlternativeWhenLoggedIn()
        {
            using (var outlook = await RunningAddIn.Start(_crm))
            {
                var ran = new List<string>();
                // The assertion follows the call directly, so the action must have run before
                // RestrictLoggedInAction returned, and the alternative must not have run at all.
                outlook.AddIn.ProxyObject.RestrictLoggedInAction(() => ran.Add("action"), () => ran.Add("alternative"));

                Assert.Equal(new[] { "action" }, ran);
            }
        }

        [Fact]
        public async Task TheItemContextMenuOffersArchiveAndAddOnlyForAMail()
        {
            using (var outlook = await RunningAddIn.Start(_crm))
            {
                var explorer = outlook.Application.ActiveExplorer();
                // ClearSelection below empties the selection before the contact is added, so each
                // menu is built for one item of one kind.
                explorer.AddToSelection(RunningAddIn.SendMail(outlook.Application, "h@example.com", "Context menu"));
                var forMail = controls(((CommandBarObject)explorer.ShowItemContextMenu()).Controls.OfType<CommandBarPopup>().Single());
                explorer.ClearSelection();
                ContactItem contact = outlook.Folder(OlDefaultFolders.olFolderContacts).Items.Add(OlItemType.olContactItem);
                contact.Save();
                explorer.AddToSelection(contact);
                var forContact = controls(((CommandBarObject)explorer.ShowItemContextMenu()).Controls.OfType<CommandBarPopup>().Single());

                Assert.Equal(new[] { "Archive", "Add", "Record Info" }, forMail.Select(x => x.Caption));
                Assert.Equal(new[] { "Contact", "Lead", "Target" }, controls((CommandBarPopup)entry(forMail, "Add")).Select(x => x.Caption));
                // A mail gets Archive, Add (Contact, Lead, Target) and Record Info, while a
                // contact gets Record Info only.
                Assert.Equal(new[] { "Record Info" }, forContact.Select(x => x.Caption));
            }
        }
    }
}
