using System.Threading.Tasks;
using System.Windows.Forms;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Containers;
using SyriBex.Entities.CRM;

namespace VelteNor.Forms.Creating
{
    public class frmCreateBug : CreationForm
    {
        private readonly TextBox txtName;
        private readonly ComboBox cmbPriority;
        private readonly ComboBox cmbType;
        private readonly ComboBox cmbStatus;
        private readonly ComboBox cmbSource;
        private readonly TextBox txtDescription;

        public frmCreateBug(CRMProxy crmProxy) : base(crmProxy)
        {
            Text = MiroRenCRMContentConfig.CreateBugTitle;
            txtName = AddTextBox("Subject", "txtName");
            cmbPriority = AddComboBox("Priority", "cmbPriority", MiroRenCRMAddFieldsOptionsConfig.BugPriorities);
            cmbType = AddComboBox("Type", "cmbType", MiroRenCRMAddFieldsOptionsConfig.BugTypes);
            cmbStatus = AddComboBox("Status", "cmbStatus", MiroRenCRMAddFieldsOptionsConfig.BugStatuses);
            cmbSource = AddComboBox("Source", "cmbSource", MiroRenCRMAddFieldsOptionsConfig.BugSources);
            txtDescription = AddDescription();
        }

        protected override void Prefill(EmailInfoContainer email)
        {
            txtName.Text = email.Subject;
            txtDescription.Text = email.Body;
        }

        public override Task<bool> Save()
        {
            var bug = new Bug(CrmProxy.GetUserId())
            {
                name = txtName.Text,
                priority = cmbPriority.Text,
                type = cmbType.Text,
                status = cmbStatus.Text,
                source = cmbSource.Text,
                description = txtDescription.Text
            };
            return Send(bug, bug.name);
        }
    }
}
