using System.Threading.Tasks;
using System.Windows.Forms;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Containers;
using SyriBex.Entities.CRM;

namespace VelteNor.Forms.Creating
{
    public class frmCreateCase : CreationForm
    {
        private readonly TextBox txtName;
        private readonly TextBox txtAccount;
        private readonly ComboBox cmbPriority;
        private readonly ComboBox cmbStatus;
        private readonly ComboBox cmbType;
        private readonly TextBox txtDescription;

        public frmCreateCase(CRMProxy crmProxy) : base(crmProxy)
        {
            Text = MiroRenCRMContentConfig.CreateCaseTitle;
            txtName = AddTextBox("Subject", "txtName");
            txtAccount = AddAccountPicker();
            cmbPriority = AddComboBox("Priority", "cmbPriority", MiroRenCRMAddFieldsOptionsConfig.CasePriorities);
            cmbStatus = AddComboBox("Status", "cmbStatus", MiroRenCRMAddFieldsOptionsConfig.CaseStatuses);
            cmbType = AddComboBox("Type", "cmbType", MiroRenCRMAddFieldsOptionsConfig.CaseTypes);
            txtDescription = AddDescription();
        }

        protected override void Prefill(EmailInfoContainer email)
        {
            txtName.Text = email.Subject;
            txtDescription.Text = email.Body;
        }

        public override Task<bool> Save()
        {
            var crmCase = new Case(CrmProxy.GetUserId())
            {
                name = txtName.Text,
                account_id = AccountId,
                account_name = txtAccount.Text,
                priority = cmbPriority.Text,
                status = cmbStatus.Text,
                type = cmbType.Text,
                description = txtDescription.Text
            };
            return Send(crmCase, crmCase.name, crmCase.account_id);
        }
    }
}
