// Stand-in for the Outlook host: the window in which the user opens an item and changes it. The
// item's fields are edited in a property grid and its body as text; a note's text has its subject
// as its first line, as in Outlook's note window, and its grid sets what Outlook's Categorize sets.
// Save saves the item (ItemChange, or ItemAdd for a new one).
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    internal sealed class ItemForm : Form
    {
        private readonly StandInItem _item;
        private readonly TextBox _body = new TextBox { Name = "body", Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true, Dock = DockStyle.Fill };

        internal ItemForm(StandInItem item)
        {
            _item = item;
            Text = item.Subject == "" ? "New item" : item.Subject;
            ClientSize = new Size(520, 480);
            StartPosition = FormStartPosition.CenterParent;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var save = new Button { Text = "Save", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(save);
            CancelButton = cancel;

            _body.Text = item.Body.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            Controls.Add(_body);
            Controls.Add(new PropertyGrid { SelectedObject = item, Dock = DockStyle.Top, Height = 300 });
            Controls.Add(buttons);
            FormClosed += (sender, e) => { if (DialogResult == DialogResult.OK) saveItem(); };
        }

        private void saveItem()
        {
            var text = _body.Text.Replace("\r\n", "\n");
            var note = _item as NoteItem;
            if (note != null)
            {
                var lines = text.Split(new[] { '\n' }, 2);
                note.Subject = lines[0];
                note.Body = lines.Length > 1 ? lines[1] : "";
            }
            else
            {
                _item.Body = text;
            }
            _item.Save();
        }
    }
}
