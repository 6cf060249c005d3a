/*
 * Shows a strip with progress of the sent-email synchronization, then the counts of synchronized
 * emails. A worker reports through SetProgress and SetResult, and each marshals itself onto the UI
 * thread with Invoke when needed. The first progress call after a result swaps the two count
 * labels for the action label, waiting image and cancel button; SetResult swaps them back.
 * isProcessing records which set is showing. Cancel flags the mail-checking service and cancels
 * the token source, and the cancel button asks for confirmation before it cancels and hides the
 * panel through the proxy.
 */
using ElveRen.OutlookOriented;
using VelteNor.SynchronizationModule.SentMailsSynchronizationModule;

namespace ElveRen.SynchronizationModule
{
    using System.Windows.Forms;

    public class ItemsSynchronizationNotificationPanel : UserControl, ISentItemsRefreshingNotifier
    {
        private readonly OutlookProxyObject _outlookProxyObject;
        /// <summary>
        /// Starts false, so the first SetProgress call switches the layout to progress mode.
        /// </summary>
        private bool isProcessing = false;
        private System.ComponentModel.IContainer components = null;
        private PictureBox pictureBox1;
        private Label ActionLabel;
        private Button cancelButton;
        private Label toCRMLabel;
        private Label fromCRMLabel;

        /// <summary>
        /// Created once in the constructor. After Cancel it stays cancelled unless a caller assigns
        /// a new source through this setter.
        /// </summary>
        public System.Threading.CancellationTokenSource CancellationTokenSource { get; set; }

        public ItemsSynchronizationNotificationPanel(OutlookProxyObject outlookProxyObject)
        {
            _outlookProxyObject = outlookProxyObject;
            this.InitializeComponent();
            CancellationTokenSource = new System.Threading.CancellationTokenSource();
            this.VisibleChanged += OnVisibleChanged;
        }


        /// <summary>
        /// Clears the action text whenever visibility changes, so a panel that is shown again
        /// starts without old text.
        /// </summary>
        private void OnVisibleChanged(object sender, System.EventArgs eventArgs)
        {
            ActionLabel.Text = "";
        }

        public void SetResult(int fromCrm, int toCrm)
        {
            if (InvokeRequired)
            {
                this.Invoke(new System.Action<int, int>(SetResult), fromCrm, toCrm);
                return;
            }
            isProcessing = false;
            // Only counts above 1 get the plural wording, so both 0 and 1 read "email was
            // synchronized".
            fromCRMLabel.Text = fromCrm.ToString() + (fromCrm > 1 ? " emails were synchronized from ElrorenCRM" : " email was synchronized from ElrorenCRM");
            toCRMLabel.Text = toCrm.ToString() + (toCrm > 1 ? " emails were synchronized to ElrorenCRM" : " email was synchronized to ElrorenCRM");
            fromCRMLabel.Visible = true;
            toCRMLabel.Visible = true;
            ActionLabel.Visible = false;
            cancelButton.Visible = false;
            pictureBox1.Visible = false;
        }

        public void SetProgress(string action, double percentage)
        {
            if (InvokeRequired)
            {
                this.Invoke(new System.Action<string, double>(SetProgress), action, percentage);
                return;
            }
            if (!isProcessing)
            {
                fromCRMLabel.Visible = false;
                toCRMLabel.Visible = false;
                ActionLabel.Visible = true;
                cancelButton.Visible = true;
                pictureBox1.Visible = true;
            }
            isProcessing = true;
            // Always appends a space after the action. A percentage of 0 or less adds nothing
            // more; "Loading" with 12.3456 gives "Loading (12.35%)".
            System.Text.StringBuilder sb = new System.Text.StringBuilder(action).Append(' ');
            if (percentage > 0)
            {
                sb = sb.Append('(').Append(System.Math.Round(percentage, 2)).Append('%').Append(')');
            }

            this.ActionLabel.Text = sb.ToString();
        }
        /// <summary>
        /// Sets the "Cancelling" text first, then flags the mail-checking service, then cancels the
        /// token source.
        /// </summary>
        public void Cancel()
        {
            setCancelText();
            _outlookProxyObject.MailCheckingService.IsCancelled = true;
            CancellationTokenSource.Cancel();
        }

        private void setCancelText()
        {
            if (InvokeRequired)
            {
                this.Invoke(new System.Action(setCancelText));
                return;
            }
            ActionLabel.Text = "Cancelling";
        }

        public void Collapse()
        {
            if (InvokeRequired) 
            {
                this.Invoke(new System.Action(Collapse));
                return;
            }

            _outlookProxyObject.HideNotifierPanel();
        }

        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            // Asks for confirmation only while the mail-checking service reports it has started;
            // otherwise the click does nothing.
            if (_outlookProxyObject.MailCheckingService.IsStarted && MessageBox.Show("Are you sure you want to cancel sent emails synchronizing?", "Confirmation", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Cancel();
                Collapse();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pictureBox1 = new PictureBox();
            this.ActionLabel = new Label();
            this.cancelButton = new Button();
            this.toCRMLabel = new Label();
            this.fromCRMLabel = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ElveRen.Properties.Resources.waiting;
            this.pictureBox1.Location = new System.Drawing.Point(8, 5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(309, 36);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // ActionLabel
            // 
            this.ActionLabel.AutoSize = true;
            this.ActionLabel.Location = new System.Drawing.Point(320, 10);
            this.ActionLabel.Name = "ActionLabel";
            this.ActionLabel.Size = new System.Drawing.Size(13, 13);
            this.ActionLabel.TabIndex = 2;
            this.ActionLabel.Text = ":)";
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cancelButton.Location = new System.Drawing.Point(919, 5);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // toCRMLabel
            // 
            this.toCRMLabel.AutoSize = true;
            this.toCRMLabel.Location = new System.Drawing.Point(8, 27);
            this.toCRMLabel.Name = "toCRMLabel";
            this.toCRMLabel.Size = new System.Drawing.Size(9, 13);
            this.toCRMLabel.TabIndex = 4;
            this.toCRMLabel.Text = "|";
            // 
            // fromCRMLabel
            // 
            this.fromCRMLabel.AutoSize = true;
            this.fromCRMLabel.Location = new System.Drawing.Point(8, 5);
            this.fromCRMLabel.Name = "fromCRMLabel";
            this.fromCRMLabel.Size = new System.Drawing.Size(9, 13);
            this.fromCRMLabel.TabIndex = 5;
            this.fromCRMLabel.Text = "|";
            // 
            // ItemsSynchronizationNotificationPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.fromCRMLabel);
            this.Controls.Add(this.toCRMLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.ActionLabel);
            this.Controls.Add(this.pictureBox1);
            this.Margin = new Padding(5);
            this.Name = "ItemsSynchronizationNotificationPanel";
            this.Padding = new Padding(5);
            this.Size = new System.Drawing.Size(1002, 45);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Maps the interface's Visible to the control's own Visible. Setting it raises
        /// VisibleChanged, which clears the action text.
        /// </summary>
        bool ISentItemsRefreshingNotifier.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }
    }
}
