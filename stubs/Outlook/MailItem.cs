// Stand-in for the Outlook host's object model: mail and post items, with recipients,
// attachments, sending, and a post item that is saved as a mail when its class says IPM.Note.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public class MailItem : StandInItem
    {
        private string _body;
        private string _htmlBody;

        public MailItem()
            : base("IPM.Note")
        {
            Recipients = new Recipients();
            Attachments = new Attachments(this);
            SenderEmailAddress = "";
            SenderName = "";
            SentOn = NoDate;
            ReceivedTime = NoDate;
        }

        public Recipients Recipients { get; }

        public Attachments Attachments { get; }

        public string To
        {
            get { return joinRecipients(OlMailRecipientType.olTo); }
            set { setRecipients(OlMailRecipientType.olTo, value); }
        }

        public string CC
        {
            get { return joinRecipients(OlMailRecipientType.olCC); }
            set { setRecipients(OlMailRecipientType.olCC, value); }
        }

        public string BCC
        {
            get { return joinRecipients(OlMailRecipientType.olBCC); }
            set { setRecipients(OlMailRecipientType.olBCC, value); }
        }

        /// <summary>
        /// The body last written wins: text written as HTMLBody reads back as Body without its
        /// tags, and a plain Body reads back as HTMLBody in one paragraph.
        /// </summary>
        public override string Body
        {
            get
            {
                if (_body != null)
                    return _body;
                if (_htmlBody == null)
                    return "";
                var text = Regex.Replace(_htmlBody, @"<(head|style|script)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"<br\s*/?>|</p>|</div>", "\r\n", RegexOptions.IgnoreCase);
                return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Trim();
            }
            set
            {
                _body = value ?? "";
                _htmlBody = null;
            }
        }

        public string HTMLBody
        {
            get
            {
                if (_htmlBody != null)
                    return _htmlBody;
                if (string.IsNullOrEmpty(_body))
                    return "";
                return "<html><body><p>" + WebUtility.HtmlEncode(_body).Replace("\r\n", "<br>").Replace("\n", "<br>") + "</p></body></html>";
            }
            set
            {
                _htmlBody = value ?? "";
                _body = null;
            }
        }

        /// <summary>
        /// Setting it sets SenderEmailAddress and SenderName.
        /// </summary>
        public AddressEntry Sender
        {
            get { return SenderEmailAddress == "" ? null : new AddressEntry(SenderEmailAddress, SenderName); }
            set
            {
                SenderEmailAddress = value == null ? "" : value.Address ?? "";
                SenderName = value == null ? "" : value.Name ?? "";
            }
        }

        public string SenderEmailAddress { get; private set; }

        public string SenderName { get; private set; }

        /// <summary>
        /// 1/1/4501 until the mail is sent or the time is set through the PropertyAccessor.
        /// </summary>
        public DateTime SentOn { get; private set; }

        public DateTime ReceivedTime { get; private set; }

        /// <summary>
        /// Type is an OlSaveAsType: olHTML (the default here) writes HTMLBody, olTXT writes Body.
        /// </summary>
        public void SaveAs(string Path, object Type = null)
        {
            var type = Type == null || Type is Missing ? OlSaveAsType.olHTML : (OlSaveAsType)Convert.ToInt32(Type);
            switch (type)
            {
                case OlSaveAsType.olHTML:
                    File.WriteAllText(Path, HTMLBody);
                    break;
                case OlSaveAsType.olTXT:
                    File.WriteAllText(Path, Body);
                    break;
                default:
                    throw new COMException("The stand-in saves mail only as olHTML or olTXT.", unchecked((int)0x80004001));
            }
        }

        /// <summary>
        /// As sending does: the sent and received times become now, the sender is the mailbox's
        /// account, and the mail moves into its store's Sent Items (ItemAdd there).
        /// </summary>
        public void Send()
        {
            var folder = Folder ?? Home;
            if (folder == null)
                throw new COMException("The mail belongs to no folder.", unchecked((int)0x80004005));

            var store = folder.Store;
            var account = store.Session.Accounts.Snapshot().FirstOrDefault(x => x.DeliveryStore == store)
                ?? store.Session.Accounts[1];
            SentOn = Now();
            ReceivedTime = SentOn;
            SenderEmailAddress = account.SmtpAddress;
            SenderName = account.DisplayName;
            Stamp();
            Folder?.Items.Leave(this);
            ((Folder)store.GetDefaultFolder(OlDefaultFolders.olFolderSentMail)).Items.Join(this);
        }

        internal override bool TrySetMapped(string schemaName, object value)
        {
            if (string.Equals(schemaName, PropertyAccessor.SentOnTag, StringComparison.OrdinalIgnoreCase))
            {
                var time = Convert.ToDateTime(value);
                SentOn = time.Kind == DateTimeKind.Local ? time : DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime();
                ReceivedTime = SentOn;
                return true;
            }
            if (string.Equals(schemaName, PropertyAccessor.SenderEmailAddressTag, StringComparison.OrdinalIgnoreCase))
            {
                SenderEmailAddress = Convert.ToString(value) ?? "";
                return true;
            }
            if (string.Equals(schemaName, PropertyAccessor.SenderNameTag, StringComparison.OrdinalIgnoreCase))
            {
                SenderName = Convert.ToString(value) ?? "";
                return true;
            }
            return false;
        }

        internal override bool TryGetMapped(string schemaName, out object value)
        {
            value = null;
            if (string.Equals(schemaName, PropertyAccessor.SentOnTag, StringComparison.OrdinalIgnoreCase))
                value = SentOn.ToUniversalTime();
            else if (string.Equals(schemaName, PropertyAccessor.SenderEmailAddressTag, StringComparison.OrdinalIgnoreCase))
                value = SenderEmailAddress;
            else if (string.Equals(schemaName, PropertyAccessor.SenderNameTag, StringComparison.OrdinalIgnoreCase))
                value = SenderName;
            return value != null;
        }

        private string joinRecipients(OlMailRecipientType type)
        {
            return string.Join("; ", Recipients.Snapshot().Where(x => x.Type == (int)type).Select(x => x.Address));
        }

        private void setRecipients(OlMailRecipientType type, string addresses)
        {
            foreach (var recipient in Recipients.Snapshot().Where(x => x.Type == (int)type))
                Recipients.RemoveInternal(recipient);

            var parts = (addresses ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts.Select(x => x.Trim()).Where(x => x.Length > 0))
                Recipients.Add(part).Type = (int)type;
        }
    }

    /// <summary>
    /// Saved with MessageClass "IPM.Note", a post item is stored as a MailItem with the same
    /// EntryID, subject, body, categories, user properties and PropertyAccessor values, so that
    /// NameSpace.GetItemFromID returns that MailItem.
    /// </summary>
    public class PostItem : StandInItem
    {
        private MailItem _storedMail;

        public PostItem()
            : base("IPM.Post")
        {
        }

        public override void Save()
        {
            if (!string.Equals(MessageClass, "IPM.Note", StringComparison.OrdinalIgnoreCase))
            {
                base.Save();
                return;
            }

            Stamp();
            bool first = _storedMail == null;
            var mail = _storedMail ?? new MailItem();
            _storedMail = mail;
            mail.EntryID = EntryID;
            mail.CreationTime = CreationTime;
            mail.LastModificationTime = LastModificationTime;
            mail.Subject = Subject;
            mail.Body = Body;
            mail.Categories = Categories;
            foreach (ItemProperty property in ItemProperties)
                mail.ItemProperties.Add(property.Name, property.Type).Value = property.Value;
            foreach (var pair in PropertyAccessor.Values())
                mail.PropertyAccessor.SetProperty(pair.Key, pair.Value);

            if (first)
            {
                // A post that was saved as a post before now gives way to the mail.
                Folder?.Items.Leave(this);
                Home?.Items.Join(mail);
            }
            else
            {
                mail.Folder?.Items.RaiseItemChange(mail);
            }
        }

        public override void Delete()
        {
            if (_storedMail != null)
                _storedMail.Delete();
            else
                base.Delete();
        }
    }

    public class Attachments : StandInCollection<Attachment>
    {
        private readonly StandInItem _owner;

        internal Attachments(StandInItem owner)
        {
            _owner = owner;
        }

        public dynamic Parent
        {
            get { return _owner; }
        }

        public Attachment this[object Index]
        {
            get { return ItemAt(Index); }
        }

        /// <summary>
        /// Source is a file path; its bytes are read now and kept with the item.
        /// </summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            var path = Source as string;
            if (string.IsNullOrEmpty(path))
                throw new COMException("The stand-in attaches files only, given by their path.", unchecked((int)0x80070057));
            if (!File.Exists(path))
                throw new COMException("Cannot find this file: " + path, unchecked((int)0x80070002));

            var type = Type == null || Type is Missing ? OlAttachmentType.olByValue : (OlAttachmentType)Convert.ToInt32(Type);
            var fileName = System.IO.Path.GetFileName(path);
            var displayName = DisplayName as string;
            var attachment = new Attachment(this, File.ReadAllBytes(path), fileName,
                string.IsNullOrEmpty(displayName) ? fileName : displayName, type,
                type == OlAttachmentType.olByReference ? System.IO.Path.GetFullPath(path) : "");
            AddInternal(attachment);
            return attachment;
        }

        public void Remove(int Index)
        {
            RemoveInternal(ItemAt(Index));
        }
    }

    public class Attachment
    {
        private readonly Attachments _owner;
        private readonly byte[] _content;

        internal Attachment(Attachments owner, byte[] content, string fileName, string displayName, OlAttachmentType type, string pathName)
        {
            _owner = owner;
            _content = content;
            FileName = fileName;
            DisplayName = displayName;
            Type = type;
            PathName = pathName;
        }

        public string FileName { get; }

        public string DisplayName { get; set; }

        public string PathName { get; }

        public OlAttachmentType Type { get; }

        public int Size
        {
            get { return _content.Length; }
        }

        /// <summary>
        /// Writes the kept bytes to Path.
        /// </summary>
        public void SaveAsFile(string Path)
        {
            File.WriteAllBytes(Path, _content);
        }

        public void Delete()
        {
            _owner.RemoveInternal(this);
        }
    }
}
