/*
 * A modal picker over eNameValue entries: SetAccounts fills the list, then ShowWithResult shows it
 * and turns the selected entry into an id. The list shows each entry's value member and the result
 * takes the same entry's name member. Enter and Escape press OK and Cancel through AcceptButton
 * and CancelButton.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.RESTObjects;

namespace VelteNor.Forms
{
    /// <summary>
    /// Lists accounts by name (eNameValue.value); the result is the chosen entry's id
    /// (eNameValue.name).
    /// </summary>
    public class frmSelectAccount : Form
    {
        /// <summary>
        /// The items are the eNameValue objects themselves; DisplayMember only picks the text
        /// shown, so SelectedItem casts back to the entry.
        /// </summary>
        private readonly ListBox lstAccounts = new ListBox { Name = "lstAccounts", Dock = DockStyle.Fill, DisplayMember = "value" };

        public frmSelectAccount()
        {
            Text = MiroRenCRMContentConfig.SelectAccountTitle;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            var btnOK = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            // With RightToLeft flow, Cancel is added first and sits at the right edge, and OK sits
            // to its left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOK);
            Controls.Add(lstAccounts);
            Controls.Add(buttons);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        public void SetAccounts(List<eNameValue> accounts)
        {
            lstAccounts.Items.Clear();
            lstAccounts.Items.AddRange(accounts.ToArray());
        }

        /// <summary>
        /// Shows the list modally; ResultString is the chosen account's id, empty when cancelled or
        /// nothing is chosen.
        /// </summary>
        public OperationResultContainer ShowWithResult()
        {
            // Pressing OK with nothing selected gives null here, so the result is empty, just as
            // it is on cancel.
            var chosen = ShowDialog() == DialogResult.OK ? lstAccounts.SelectedItem as eNameValue : null;
            return new OperationResultContainer { ResultString = chosen?.name ?? string.Empty };
        }
    }
}
