using System.Threading.Tasks;
using System.Windows.Forms;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Containers;
using SyriBex.Entities.CRM;

namespace VelteNor.Forms.Creating
{
    public class frmCreateMeeting : CreationForm
    {
        private readonly TextBox txtName;
        private readonly DateTimePicker dtpStart;
        private readonly NumericUpDown nudDuration;
        private readonly TextBox txtLocation;
        private readonly TextBox txtDescription;

        public frmCreateMeeting(CRMProxy crmProxy) : base(crmProxy)
        {
            Text = MiroRenCRMContentConfig.CreateMeetingTitle;
            txtName = AddTextBox("Subject", "txtName");
            dtpStart = AddStart();
            nudDuration = AddDuration();
            txtLocation = AddTextBox("Location", "txtLocation");
            txtDescription = AddDescription();
        }

        /// <summary>
        /// Only the subject and body come from the mail; start, duration and location keep the
        /// values they were added with.
        /// </summary>
        protected override void Prefill(EmailInfoContainer email)
        {
            txtName.Text = email.Subject;
            txtDescription.Text = email.Body;
        }

        public override Task<bool> Save()
        {
            // The cast drops any fraction of the spinner value. date_end and duration_minutes both
            // use this whole number, e.g. a 10:00 start and 90 give 11:30.
            var minutes = (int)nudDuration.Value;
            var meeting = new Appointment(CrmProxy.GetUserId())
            {
                name = txtName.Text,
                date_start = dtpStart.Checked ? ToCrmDate(dtpStart.Value) : string.Empty,
                date_end = ToCrmDate(dtpStart.Value.AddMinutes(minutes)),
                duration_minutes = minutes.ToString(),
                location = txtLocation.Text,
                description = txtDescription.Text
            };
            return Send(meeting, meeting.name, meeting.date_start);
        }
    }
}
