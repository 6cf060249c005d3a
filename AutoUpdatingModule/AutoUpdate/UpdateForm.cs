/*
 * A modal dialog offers a version, starts the Updater's download when the user agrees, and shows
 * its progress. The _downloading flag ties the pieces together. The download button sets it, the
 * Updater's IsLoaded event clears it, and OnFormClosing cancels the Updater only while it is still
 * set, so closing after a finished download cancels nothing. SetProgress may be called from
 * another thread and moves itself onto the UI thread.
 */
using System;
using System.Windows.Forms;
using SolmeDor.Configs;

namespace AutoUpdatingModule.AutoUpdate
{
    /// <summary>
    /// Asks whether to download the offered version, then shows the download progress. Closing it
    /// while downloading cancels the download; the Updater closes it itself once the files are in.
    /// </summary>
    public class UpdateForm : Form
    {
        private readonly Updater _updater;
        private bool _downloading = false;
        private Label messageLabel;
        private ProgressBar progressBar;
        private Button downloadButton;
        private Button cancelButton;

        public UpdateForm(Updater updater)
        {
            _updater = updater;
            // IsLoaded is raised when both files are downloaded, before the Updater closes this window.
            _updater.IsLoaded += (sender, e) => _downloading = false;
            this.InitializeComponent();
        }

        public void Open(string version, IWin32Window owner)
        {
            messageLabel.Text = "Version " + version + " is available. Download and install it?";
            ShowDialog(owner);
        }

        /// <summary>
        /// May be called from a download thread; the call re-runs itself on the UI thread.
        /// </summary>
        public void SetProgress(double percent, string text)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action<double, string>(SetProgress), percent, text);
                return;
            }
            // Clamps to the bar's 0 to 100 range, and the cast drops the fraction: 104.7 becomes
            // 100, -3 becomes 0 and 99.9 becomes 99.
            progressBar.Value = (int)Math.Max(0, Math.Min(100, percent));
            messageLabel.Text = text;
        }

        private void downloadButton_Click(object sender, EventArgs e)
        {
            _downloading = true;
            downloadButton.Enabled = false;
            progressBar.Visible = true;
            _updater.Start();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_downloading)
            {
                // Cleared first, so a later closing of the same form does not call Cancel again.
                _downloading = false;
                _updater.Cancel();
            }
            base.OnFormClosing(e);
        }

        private void InitializeComponent()
        {
            this.messageLabel = new Label();
            this.progressBar = new ProgressBar();
            this.downloadButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new System.Drawing.Point(12, 12);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(360, 34);
            this.messageLabel.TabIndex = 0;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 52);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(360, 20);
            this.progressBar.TabIndex = 1;
            this.progressBar.Visible = false;
            // 
            // downloadButton
            // 
            this.downloadButton.Location = new System.Drawing.Point(216, 84);
            this.downloadButton.Name = "downloadButton";
            this.downloadButton.Size = new System.Drawing.Size(75, 23);
            this.downloadButton.TabIndex = 2;
            this.downloadButton.Text = "Download";
            this.downloadButton.Click += new EventHandler(this.downloadButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(297, 84);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // UpdateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 119);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.downloadButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = MiroRenCRMContentConfig.AutoUpdateCenterTitle;
            this.ResumeLayout(false);
        }
    }
}
