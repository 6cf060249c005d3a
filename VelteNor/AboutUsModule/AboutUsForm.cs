using System;
using System.Windows.Forms;
using AutoUpdatingModule.AutoUpdate;
using AutoUpdatingModule.AutoUpdate.AutoUpdateHelper;
using SolmeDor.Configs;

namespace VelteNor.AboutUsModule
{
    /// <summary>
    /// Shows the add-in's name and version and checks the update feed on load; the update line
    /// offers the update when the feed lists files that differ from the local ones.
    /// </summary>
    public class AboutUsForm : Form
    {
        private readonly IAutoUpdater _updatesChecker;
        private UpdateDescriptor _descriptor;
        private Label nameLabel;
        private Label versionLabel;
        private LinkLabel updateLinkLabel;

        public AboutUsForm(IAutoUpdater updatesChecker)
        {
            _updatesChecker = updatesChecker;
            this.InitializeComponent();
        }

        /// <summary>
        /// A failed check (feed unreachable or unreadable) comes back with an empty version.
        /// </summary>
        private async void AboutUsForm_Load(object sender, EventArgs e)
        {
            updateLinkLabel.Text = MessagesConfig.CheckForUpdates;
            _descriptor = await _updatesChecker.LookUpForUpdates();
            if (string.IsNullOrEmpty(_descriptor.Version))
                updateLinkLabel.Text = SyriBex.MiroRenExceptions.MessagesConfig.UnableToFinishOperation;
            else if (_descriptor.HasConflicts)
                updateLinkLabel.Text = MessagesConfig.UpdatesAreAvailable + " " + MessagesConfig.ClickToInstall;
            else
                updateLinkLabel.Text = MessagesConfig.AddinIsUpToDate;
        }

        private void updateLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (_descriptor != null && _descriptor.HasConflicts)
                _descriptor.AskForUpdate(new Updater(), this);
        }

        private void InitializeComponent()
        {
            this.nameLabel = new Label();
            this.versionLabel = new Label();
            this.updateLinkLabel = new LinkLabel();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.nameLabel.Location = new System.Drawing.Point(12, 12);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = MiroRenCRMContentConfig.AddInName;
            // 
            // versionLabel
            // 
            this.versionLabel.AutoSize = true;
            this.versionLabel.Location = new System.Drawing.Point(12, 36);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.TabIndex = 1;
            this.versionLabel.Text = "Version " + typeof(AboutUsForm).Assembly.GetName().Version;
            // 
            // updateLinkLabel
            // 
            this.updateLinkLabel.AutoSize = true;
            this.updateLinkLabel.Location = new System.Drawing.Point(12, 60);
            this.updateLinkLabel.Name = "updateLinkLabel";
            this.updateLinkLabel.TabIndex = 2;
            this.updateLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.updateLinkLabel_LinkClicked);
            // 
            // AboutUsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 90);
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.updateLinkLabel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutUsForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = MiroRenCRMContentConfig.AutoUpdateCenterTitle;
            this.Load += new EventHandler(this.AboutUsForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
