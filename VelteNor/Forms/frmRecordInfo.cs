/*
 * Shows one record's CRM details as lines of text in a fixed, centred dialog that its Close button
 * dismisses with a Cancel result. Setting RecordInfoContainer fills the label, which the
 * constructor has already created through InitializeComponent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SolmeDor.Configs;
using SyriBex.Containers;

namespace VelteNor.Forms
{
    /// <summary>
    /// What the selected item's marks say of its CRM record; shown when RecordInfoContainer is set.
    /// </summary>
    public class frmRecordInfo : Form
    {
        private RecordInfoContainer _recordInfoContainer;
        private Label lblInfo;

        public frmRecordInfo()
        {
            InitializeComponent();
        }

        public RecordInfoContainer RecordInfoContainer
        {
            get { return _recordInfoContainer; }
            set
            {
                _recordInfoContainer = value;
                // Without a CRM id none of the other fields are shown. Otherwise each field gets
                // its own line, from CRM id down to Last synchronization, six lines in all.
                lblInfo.Text = string.IsNullOrEmpty(value.CrmId)
                    ? MessagesConfig.NotEnoughInformationAboutRecord
                    : string.Join(Environment.NewLine,
                        "CRM id: " + value.CrmId,
                        "Module: " + value.Module,
                        "Assigned user id: " + value.AssignedUserId,
                        "Assigned user name: " + value.AssignedUserName,
                        "CRM domain: " + value.CrmDomain,
                        "Last synchronization: " + value.LastSynchronizationTime);
            }
        }

        private void InitializeComponent()
        {
            Text = MiroRenCRMContentConfig.RecordInfo;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 170);

            lblInfo = new Label { Name = "lblInfo", Location = new Point(12, 12), Size = new Size(396, 110) };
            var btnClose = new Button { Name = "btnClose", Text = "Close", Location = new Point(333, 133), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            CancelButton = btnClose;
            Controls.AddRange(new Control[] { lblInfo, btnClose });
        }
    }
}
