/*
 * A settings dialog edits the CRM login held in a clsSettings object and four sent mail options
 * held in the application settings. The constructor fills the controls from both stores. The Login
 * and Logout buttons act on the CRMProxy at once and refresh the status label, while the options
 * are written only when OK is clicked. The shorter constructor takes the proxy from a user session
 * and loads the settings itself.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElveRen.OutlookOriented;
using ElveRen.Properties;
using SolmeDor.Configs;
using SuiteCRMClient;

namespace ElveRen.Forms
{
    /// <summary>
    /// The CRM login (address, user name, password) and the sent mail options. A successful
    /// login is saved for the next start; the options are saved with OK.
    /// </summary>
    public class frmSettings : Form
    {
        private readonly CRMProxy _crmProxy;
        private readonly clsSettings _settings;
        private TextBox txtUrl;
        private TextBox txtUserName;
        private TextBox txtPassword;
        private Label lblStatus;
        private CheckBox chkSyncSentEmails;
        private NumericUpDown numSentMailsCheckingInterval;
        private CheckBox chkSyncAttachments;
        private CheckBox chkSyncSentEmailsAfterLastSync;

        public frmSettings(CRMUsersession crmUserSession)
            : this(null, crmUserSession.CrmProxy, new SettingsProvider().GetSettings())
        {
        }

        public frmSettings(OutlookProxyObject proxyObject, CRMProxy crmProxy, clsSettings settings)
        {
            _crmProxy = crmProxy;
            _settings = settings;
            InitializeComponent();
            txtUrl.Text = settings.CrmUrl;
            txtUserName.Text = settings.UserName;
            txtPassword.Text = settings.Password;
            chkSyncSentEmails.Checked = Settings.Default.SyncSentEmails;
            // A stored interval below the control's minimum is raised to it, since NumericUpDown
            // rejects a Value outside its range.
            numSentMailsCheckingInterval.Value = Math.Max(numSentMailsCheckingInterval.Minimum, Settings.Default.SentMailsCheckingInterval);
            chkSyncAttachments.Checked = Settings.Default.SyncAttachments;
            chkSyncSentEmailsAfterLastSync.Checked = Settings.Default.SyncSentEmailsAfterLastSync;
            showState();
        }

        /// <summary>
        /// Logs in with the typed address, user name and password and saves them when the CRM
        /// accepts them; an empty field or a refused login is told to the user.
        /// </summary>
        public async Task Login()
        {
            // The password is tested with IsNullOrEmpty rather than IsNullOrWhiteSpace, so a
            // password of spaces passes, while the address and user name need visible text.
            if (string.IsNullOrWhiteSpace(txtUrl.Text) || string.IsNullOrWhiteSpace(txtUserName.Text) || string.IsNullOrEmpty(txtPassword.Text))
            {
                ShowMessage(Errors.YouMustSpecifyAValidUsernameAndPassword);
                return;
            }
            // The result of Login is not read. Success is judged afterwards by IsActive, and only
            // then are the trimmed address and name and the untrimmed password saved.
            await _crmProxy.Login(txtUrl.Text.Trim(), txtUserName.Text.Trim(), txtPassword.Text);
            if (_crmProxy.IsActive())
            {
                _settings.CrmUrl = txtUrl.Text.Trim();
                _settings.UserName = txtUserName.Text.Trim();
                _settings.Password = txtPassword.Text;
                _settings.Save();
            }
            else
            {
                ShowMessage(Errors.YouMustSpecifyAValidUsernameAndPassword);
            }
            showState();
        }

        public async Task Logout()
        {
            await _crmProxy.Logout();
            showState();
        }

        public void SaveOptions()
        {
            Settings.Default.SyncSentEmails = chkSyncSentEmails.Checked;
            Settings.Default.SentMailsCheckingInterval = (int)numSentMailsCheckingInterval.Value;
            Settings.Default.SyncAttachments = chkSyncAttachments.Checked;
            Settings.Default.SyncSentEmailsAfterLastSync = chkSyncSentEmailsAfterLastSync.Checked;
            Settings.Default.Save();
        }

        /// <summary>
        /// Virtual, so a derived class can show messages another way; here the form's title is the
        /// caption.
        /// </summary>
        protected virtual void ShowMessage(string text)
        {
            MessageBox.Show(this, text, Text);
        }

        private void showState()
        {
            // The user name and domain are read from the proxy's session only when IsActive
            // reports a login.
            lblStatus.Text = _crmProxy.IsActive()
                ? "Logged in as " + _crmProxy.CrmUserSession.ElrorenCrmUsername + " at " + _crmProxy.CrmUserSession.ElrorenCrmDomain
                : "Not logged in";
        }

        /// <summary>
        /// The controls are built in code. OK saves the options in its Click handler and closes the
        /// dialog through its DialogResult. Cancel closes without saving the options, but a login
        /// already done stays saved.
        /// </summary>
        private void InitializeComponent()
        {
            Text = MiroRenCRMContentConfig.AddInName + ": Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 300);

            txtUrl = addField("CRM address", "txtUrl", 12);
            txtUserName = addField("User name", "txtUserName", 40);
            txtPassword = addField("Password", "txtPassword", 68);
            txtPassword.UseSystemPasswordChar = true;
            lblStatus = new Label { Name = "lblStatus", Location = new Point(12, 98), Size = new Size(396, 20) };
            var btnLogin = new Button { Name = "btnLogin", Text = "Login", Location = new Point(250, 120), Size = new Size(75, 25) };
            btnLogin.Click += async (s, e) => await Login();
            var btnLogout = new Button { Name = "btnLogout", Text = "Logout", Location = new Point(333, 120), Size = new Size(75, 25) };
            btnLogout.Click += async (s, e) => await Logout();

            chkSyncSentEmails = new CheckBox { Name = "chkSyncSentEmails", Text = "Check sent mail in the background every", Location = new Point(12, 160), Size = new Size(260, 22) };
            numSentMailsCheckingInterval = new NumericUpDown
            {
                Name = "numSentMailsCheckingInterval",
                Minimum = MiroRenCRMAddInConfig.MinSentMailRefreshCheckingInterval,
                Maximum = 1440,
                Location = new Point(275, 160),
                Size = new Size(60, 22)
            };
            var lblMinutes = new Label { Text = "minutes", Location = new Point(340, 163), Size = new Size(68, 20) };
            chkSyncAttachments = new CheckBox { Name = "chkSyncAttachments", Text = "Synchronize attachments", Location = new Point(12, 188), Size = new Size(396, 22) };
            chkSyncSentEmailsAfterLastSync = new CheckBox { Name = "chkSyncSentEmailsAfterLastSync", Text = "Only scan mail sent since the last synchronization", Location = new Point(12, 216), Size = new Size(396, 22) };

            var btnOk = new Button { Name = "btnOk", Text = "OK", Location = new Point(250, 262), Size = new Size(75, 25), DialogResult = DialogResult.OK };
            btnOk.Click += (s, e) => SaveOptions();
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Location = new Point(333, 262), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lblStatus, btnLogin, btnLogout, chkSyncSentEmails, numSentMailsCheckingInterval, lblMinutes, chkSyncAttachments, chkSyncSentEmailsAfterLastSync, btnOk, btnCancel });
        }

        /// <summary>
        /// The caption label is placed 3 pixels lower than the box, both are added to the form, and
        /// the box is returned for the caller to keep.
        /// </summary>
        private TextBox addField(string caption, string name, int top)
        {
            var textBox = new TextBox { Name = name, Location = new Point(110, top), Size = new Size(298, 22) };
            Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), Size = new Size(95, 20) });
            Controls.Add(textBox);
            return textBox;
        }
    }
}
