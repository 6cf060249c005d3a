// Stand-in for the Outlook host: the small dialog in which the user writes a new mail.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OutlookHost
{
    /// <summary>
    /// Only To, CC, subject, a plain-text body and a single attachment path can be given here,
    /// unlike Outlook's mail window, which also offers BCC, formatted text and several attachments.
    /// </summary>
    internal sealed class NewMailForm : Form
    {
        private readonly TextBox _to = new TextBox();
        private readonly TextBox _cc = new TextBox();
        private readonly TextBox _subject = new TextBox();
        private readonly TextBox _body = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical };
        private readonly TextBox _attachment = new TextBox();

        internal NewMailForm()
        {
            Text = "New mail";
            ClientSize = new Size(520, 380);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;

            addRow("To:", _to, 12);
            addRow("CC:", _cc, 42);
            addRow("Subject:", _subject, 72);
            addRow("Attachment:", _attachment, 102);
            _attachment.Width -= 90;

            var browse = new Button { Text = "Browse...", Location = new Point(430, 100), Size = new Size(80, 24) };
            browse.Click += (sender, e) => chooseAttachment();
            Controls.Add(browse);

            _body.Location = new Point(12, 136);
            _body.Size = new Size(496, 196);
            Controls.Add(_body);

            var send = new Button { Text = "Send", DialogResult = DialogResult.OK, Location = new Point(352, 344), Size = new Size(75, 26) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(433, 344), Size = new Size(75, 26) };
            Controls.Add(send);
            Controls.Add(cancel);
            AcceptButton = send;
            CancelButton = cancel;
        }

        internal string To
        {
            get { return _to.Text; }
        }

        internal string CC
        {
            get { return _cc.Text; }
        }

        internal string Subject
        {
            get { return _subject.Text; }
        }

        internal string Body
        {
            get { return _body.Text; }
        }

        /// <summary>
        /// A file to attach, or empty.
        /// </summary>
        internal string AttachmentPath
        {
            get { return _attachment.Text; }
        }

        private void addRow(string caption, TextBox box, int top)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), AutoSize = true });
            box.Location = new Point(90, top);
            box.Width = 418;
            Controls.Add(box);
        }

        private void chooseAttachment()
        {
            using (var dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    _attachment.Text = dialog.FileName;
            }
        }
    }
}
