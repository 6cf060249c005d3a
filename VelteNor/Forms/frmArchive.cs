using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElveRen;
using ElveRen.OutlookOriented;
using Microsoft.Office.Interop.Outlook;
using SolmeDor.Configs;
using SuiteCRMClient;
using VelteNor.Forms.Interfaces;
using VelteNor.Services;

namespace VelteNor.Forms
{
    /// <summary>
    /// Files the mail selected in the active explorer as a CRM email related to the records the
    /// user finds and ticks.
    /// </summary>
    public class frmArchive : Form, IServiceForm
    {
        /// <summary>
        /// The modules a mail can be filed against.
        /// </summary>
        private static readonly ModuleInfo[] Modules = { CrmModulesConfig.Accounts, CrmModulesConfig.Contacts, CrmModulesConfig.Leads, CrmModulesConfig.Cases, CrmModulesConfig.Opportunities };

        private readonly OutlookProxyObject _proxyObject;
        private readonly clsSuiteCRMHelper _crmApi;
        private TextBox txtSearch;
        private ListView lvRecords;

        public frmArchive()
        {
            _proxyObject = Globals.ThisAddIn.ProxyObject;
            _crmApi = new clsSuiteCRMHelper(_proxyObject.CrmUserSession.CrmProxy);
            InitializeComponent();
        }

        /// <summary>
        /// Lists the records whose name (for people the first or last name) starts with the
        /// search text; the item's Name is the record id and its Tag the module.
        /// </summary>
        public async Task Search()
        {
            lvRecords.Items.Clear();
            // Quotes are doubled so the text stays inside the SQL string literal. An empty search
            // gives the pattern '%' alone, which matches every record.
            var text = txtSearch.Text.Trim().Replace("'", "''");
            foreach (var module in Modules)
            {
                var table = module.Plural.ToLower();
                var isPerson = module == CrmModulesConfig.Contacts || module == CrmModulesConfig.Leads;
                var query = isPerson
                    ? table + ".first_name LIKE '" + text + "%' OR " + table + ".last_name LIKE '" + text + "%'"
                    : table + ".name LIKE '" + text + "%'";
                var result = await _crmApi.GetEntryList(module.Plural, query, "date_entered DESC", 0, false, isPerson ? new[] { "id", "first_name", "last_name" } : new[] { "id", "name" });
                // A module with no hits adds nothing. Items from all modules share one list,
                // newest first within each module.
                if (result.result_count > 0)
                    foreach (var entry in result.entry_list)
                    {
                        var name = isPerson
                            ? (_crmApi.GetValueByKey(entry, "first_name") + " " + _crmApi.GetValueByKey(entry, "last_name")).Trim()
                            : _crmApi.GetValueByKey(entry, "name");
                        lvRecords.Items.Add(new ListViewItem(new[] { name, module.Singular }) { Name = _crmApi.GetValueByKey(entry, "id"), Tag = module.Plural });
                    }
            }
        }

        /// <summary>
        /// Saves the selected mail as a CRM email (record, addresses, attachments), relates it to
        /// every ticked record and marks the mail as filed. A mail already filed (it carries a CRM
        /// id mark) is related under that id instead of being saved again.
        /// </summary>
        public async Task Archive()
        {
            var mailItem = OutlookItemsInterpretator.getSelectedItem() as MailItem;
            // Both inputs are checked before anything is sent, so a missing mail or no ticks
            // changes nothing in the CRM.
            var ticked = lvRecords.CheckedItems.Cast<ListViewItem>().ToList();
            if (mailItem == null)
            {
                ShowMessage("Select a mail to archive.");
                return;
            }
            if (ticked.Count == 0)
            {
                ShowMessage("Tick the records to archive the mail to.");
                return;
            }
            var crmId = OutlookItemsMarkingHelper.GetCRMIdMark(mailItem);
            EmailItemAddedEventArgs saved = string.IsNullOrEmpty(crmId) ? null : new EmailItemAddedEventArgs { Item = mailItem, RecordId = crmId };
            // The short-circuit skips the save when a mark was found; otherwise saved is filled by
            // the callback.
            if (saved == null && !await _proxyObject.OutlookCurrentSentMailSavingService.dowork_internal(mailItem, x => saved = x))
            {
                ShowMessage(SyriBex.MiroRenExceptions.MessagesConfig.UnableToSaveMailToCrm);
                return;
            }
            // Ticked records are grouped per module, so each module gets one relationship call
            // with all its ids. The link name is emails_ plus the lowercased plural, e.g. a plural
            // Accounts gives emails_accounts.
            foreach (var module in ticked.GroupBy(x => ((string)x.Tag).ToLower()))
            {
                await _crmApi.SetRelationshipNameValueList(CrmModulesConfig.Emails.Plural, saved.RecordId, module.Key, module.Select(x => x.Name).ToList(), "emails_" + module.Key, "");
            }
            // This runs only after every relationship call has returned; an exception above skips
            // it and leaves the dialog open.
            _proxyObject.MailItemAddDone(saved);
            // Setting DialogResult closes the form when it is shown modally.
            DialogResult = DialogResult.OK;
        }

        protected virtual void ShowMessage(string text)
        {
            MessageBox.Show(this, text, Text);
        }

        /// <summary>
        /// Enter runs the search, not the archive; Escape cancels.
        /// </summary>
        private void InitializeComponent()
        {
            Text = MiroRenCRMContentConfig.ArchiveTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 340);

            var lblArchive = new Label { Name = "lblArchive", Text = MiroRenCRMContentConfig.ArchiveLabel, Location = new Point(12, 12), Size = new Size(396, 20) };
            txtSearch = new TextBox { Name = "txtSearch", Location = new Point(12, 40), Size = new Size(313, 22) };
            var btnSearch = new Button { Name = "btnSearch", Text = "Search", Location = new Point(333, 38), Size = new Size(75, 25) };
            btnSearch.Click += async (s, e) => await Search();
            lvRecords = new ListView { Name = "lvRecords", View = View.Details, CheckBoxes = true, FullRowSelect = true, Location = new Point(12, 72), Size = new Size(396, 220) };
            lvRecords.Columns.Add("Name", 270);
            lvRecords.Columns.Add("Module", 100);
            var btnArchive = new Button { Name = "btnArchive", Text = "Archive", Location = new Point(250, 302), Size = new Size(75, 25) };
            btnArchive.Click += async (s, e) => await Archive();
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Location = new Point(333, 302), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            AcceptButton = btnSearch;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lblArchive, txtSearch, btnSearch, lvRecords, btnArchive, btnCancel });
        }
    }
}
