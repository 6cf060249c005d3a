using System.Threading.Tasks;
using System.Windows.Forms;
using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Containers;
using SyriBex.Entities.CRM;

namespace VelteNor.Forms.Creating
{
    public class frmCreateContact : CreationForm
    {
        private readonly TextBox txtFirstName;
        private readonly TextBox txtLastName;
        private readonly TextBox txtAccount;
        private readonly TextBox txtPhone;
        private readonly TextBox txtEmail;
        private readonly TextBox txtDescription;

        public frmCreateContact(CRMProxy crmProxy) : base(crmProxy)
        {
            Text = MiroRenCRMContentConfig.CreateContactTitle;
            txtFirstName = AddTextBox("First name", "txtFirstName");
            txtLastName = AddTextBox("Last name", "txtLastName");
            txtAccount = AddAccountPicker();
            txtPhone = AddTextBox("Phone", "txtPhone");
            txtEmail = AddTextBox("E-mail", "txtEmail");
            txtDescription = AddDescription();
        }

        protected override void Prefill(EmailInfoContainer email)
        {
            PrefillPerson(email, txtFirstName, txtLastName, txtEmail);
        }

        public override Task<bool> Save()
        {
            var contact = new Contact(CrmProxy.GetUserId())
            {
                first_name = txtFirstName.Text,
                last_name = txtLastName.Text,
                account_id = AccountId,
                account_name = txtAccount.Text,
                phone_work = txtPhone.Text,
                email1 = txtEmail.Text,
                description = txtDescription.Text
            };
            return Send(contact, contact.last_name);
        }
    }
}
