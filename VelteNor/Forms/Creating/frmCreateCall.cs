using System.Threading.Tasks;
using System.Windows.Forms;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Containers;
using SyriBex.Entities.CRM;

namespace VelteNor.Forms.Creating
{
    public class frmCreateCall : CreationForm
    {
        private readonly TextBox txtName;
        private readonly DateTimePicker dtpStart;
        private readonly NumericUpDown nudDuration;
        private readonly ComboBox cmbDirection;
        private readonly ComboBox cmbStatus;
        private readonly TextBox txtDescription;

        public frmCreateCall(CRMProxy crmProxy) : base(crmProxy)
        {
            Text = MiroRenCRMContentConfig.CreateCallTitle;
            txtName = AddTextBox("Subject", "txtName");
            dtpStart = AddStart();
            nudDuration = AddDuration();
            cmbDirection = AddComboBox("Direction", "cmbDirection", MiroRenCRMAddFieldsOptionsConfig.CallDirections);
            cmbStatus = AddComboBox("Status", "cmbStatus", MiroRenCRMAddFieldsOptionsConfig.CallStatuses);
            txtDescription = AddDescription();
        }

        protected override void Prefill(EmailInfoContainer email)
        {
            txtName.Text = email.Subject;
            txtDescription.Text = email.Body;
        }

        public override Task<bool> Save()
        {
            var minutes = (int)nudDuration.Value;
            var call = new Call(CrmProxy.GetUserId())
            {
                name = txtName.Text,
                date_start = dtpStart.Checked ? ToCrmDate(dtpStart.Value) : string.Empty,
                date_end = ToCrmDate(dtpStart.Value.AddMinutes(minutes)),
                duration_minutes = minutes.ToString(),
                direction = cmbDirection.Text,
                status = cmbStatus.Text,
                description = txtDescription.Text
            };
            return Send(call, call.name, call.date_start);
        }
    }
}
