using System.Threading.Tasks;
using System.Windows.Forms;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Entities.CRM;

namespace VelteNor.Forms.Creating
{
    public class frmCreateAccount : CreationForm
    {
        private readonly TextBox txtName;
        private readonly TextBox txtPhone;
        private readonly TextBox txtEmail;
        private readonly TextBox txtDescription;

        public frmCreateAccount(CRMProxy crmProxy) : base(crmProxy)
        {
            Text = MiroRenCRMContentConfig.CreateAccountTitle;
            txtName = AddTextBox("Name", "txtName");
            txtPhone = AddTextBox("Phone", "txtPhone");
            txtEmail = AddTextBox("E-mail", "txtEmail");
            txtDescription = AddDescription();
        }

        public override Task<bool> Save()
        {
            var account = new Account(CrmProxy.GetUserId())
            {
                name = txtName.Text,
                phone_office = txtPhone.Text,
                email1 = txtEmail.Text,
                description = txtDescription.Text
            };
            return Send(account, account.name);
        }
    }
}
