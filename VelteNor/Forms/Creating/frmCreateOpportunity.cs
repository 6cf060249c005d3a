using System.Threading.Tasks;
using System.Windows.Forms;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Entities.CRM;

namespace VelteNor.Forms.Creating
{
    public class frmCreateOpportunity : CreationForm
    {
        private readonly TextBox txtName;
        private readonly TextBox txtAccount;
        private readonly ComboBox cmbSalesStage;
        private readonly TextBox txtDescription;

        public frmCreateOpportunity(CRMProxy crmProxy) : base(crmProxy)
        {
            Text = MiroRenCRMContentConfig.CreateOpportunityTitle;
            txtName = AddTextBox("Name", "txtName");
            // The returned box holds the account name; Save takes the id from AccountId, not from
            // this text.
            txtAccount = AddAccountPicker();
            cmbSalesStage = AddComboBox("Sales stage", "cmbSalesStage", MiroRenCRMAddFieldsOptionsConfig.OpportunitySalesStages);
            txtDescription = AddDescription();
        }

        /// <summary>
        /// sales_stage is sent as the combo box's displayed text.
        /// </summary>
        public override Task<bool> Save()
        {
            var opportunity = new Opportunity(CrmProxy.GetUserId())
            {
                name = txtName.Text,
                account_id = AccountId,
                account_name = txtAccount.Text,
                sales_stage = cmbSalesStage.Text,
                description = txtDescription.Text
            };
            return Send(opportunity, opportunity.name, opportunity.account_id);
        }
    }
}
