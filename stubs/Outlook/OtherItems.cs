// Stand-in for the Outlook host's object model: appointment, contact, task and note items.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public class AppointmentItem : StandInItem
    {
        private DateTime _start;
        private int _duration;

        public AppointmentItem()
            : base("IPM.Appointment")
        {
            var now = Now();
            _start = now.Date.AddHours(now.Hour).AddMinutes(now.Minute < 30 ? 30 : 60);
            _duration = 30;
            Location = "";
        }

        /// <summary>
        /// Moving the start keeps the duration.
        /// </summary>
        public DateTime Start
        {
            get { return _start; }
            set { _start = value; }
        }

        /// <summary>
        /// Setting the end changes the duration.
        /// </summary>
        public DateTime End
        {
            get { return _start.AddMinutes(_duration); }
            set { _duration = (int)Math.Round((value - _start).TotalMinutes); }
        }

        /// <summary>
        /// In minutes; setting it moves the end.
        /// </summary>
        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public string Location { get; set; }
    }

    public class ContactItem : StandInItem
    {
        private string _fullName;

        public ContactItem()
            : base("IPM.Contact")
        {
            FirstName = "";
            LastName = "";
            CompanyName = "";
            JobTitle = "";
            Department = "";
            Email1Address = "";
            BusinessTelephoneNumber = "";
            MobileTelephoneNumber = "";
            HomeTelephoneNumber = "";
            BusinessFaxNumber = "";
            BusinessAddressStreet = "";
            BusinessAddressCity = "";
            BusinessAddressState = "";
            BusinessAddressPostalCode = "";
            BusinessAddressCountry = "";
            WebPage = "";
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// "First Last" unless set.
        /// </summary>
        public string FullName
        {
            get { return _fullName ?? ((FirstName ?? "") + " " + (LastName ?? "")).Trim(); }
            // Once set, the name is returned exactly as given and FirstName and LastName stay as
            // they were, whereas Outlook parses a full name that is set into those parts.
            set { _fullName = value; }
        }

        public string CompanyName { get; set; }

        public string JobTitle { get; set; }

        public string Department { get; set; }

        public string Email1Address { get; set; }

        public string BusinessTelephoneNumber { get; set; }

        public string MobileTelephoneNumber { get; set; }

        public string HomeTelephoneNumber { get; set; }

        public string BusinessFaxNumber { get; set; }

        public string BusinessAddressStreet { get; set; }

        public string BusinessAddressCity { get; set; }

        public string BusinessAddressState { get; set; }

        public string BusinessAddressPostalCode { get; set; }

        public string BusinessAddressCountry { get; set; }

        public string WebPage { get; set; }
    }

    public class TaskItem : StandInItem
    {
        public TaskItem()
            : base("IPM.Task")
        {
            StartDate = NoDate;
            DueDate = NoDate;
            Status = OlTaskStatus.olTaskNotStarted;
            Importance = OlImportance.olImportanceNormal;
        }

        /// <summary>
        /// 1/1/4501 (none) until set.
        /// </summary>
        public DateTime StartDate { get; set; }

        public DateTime DueDate { get; set; }

        public OlTaskStatus Status { get; set; }

        public OlImportance Importance { get; set; }
    }

    public class NoteItem : StandInItem
    {
        private string _text = "";

        public NoteItem()
            : base("IPM.StickyNote")
        {
        }

        /// <summary>
        /// As in Outlook, a note's body starts with its subject line; what is set is the text
        /// that follows it; an empty note's body is empty.
        /// </summary>
        public override string Body
        {
            get { return Subject == "" && _text == "" ? "" : Subject + "\r\n" + _text; }
            // Here Subject is set on its own and the body setter keeps it, whereas in Outlook a
            // note's Subject is read-only and is taken from the first line of the body that is
            // set.
            set { _text = value ?? ""; }
        }
    }
}
