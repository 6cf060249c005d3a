using System.Threading.Tasks;
using System.Windows.Forms;
using SuiteCRMClient;
using SyriBex.Containers;
using SyriBex.Entities.CRM;
using SyriBex.Factories;

namespace VelteNor.Forms.Creating
{
    /// <summary>
    /// Creates a person of a module of people whose company is typed (leads, targets), prefilled
    /// from the mail's sender.
    /// </summary>
    public abstract class PersonCreationForm<T> : CreationForm where T : CrmPerson
    {
        private readonly TextBox txtFirstName;
        private readonly TextBox txtLastName;
        private readonly TextBox txtAccount;
        private readonly TextBox txtPhone;
        private readonly TextBox txtEmail;
        private readonly TextBox txtDescription;

        protected PersonCreationForm(CRMProxy crmProxy, string title) : base(crmProxy)
        {
            Text = title;
            txtFirstName = AddTextBox("First name", "txtFirstName");
            txtLastName = AddTextBox("Last name", "txtLastName");
            txtAccount = AddTextBox("Account", "txtAccount");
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
            var person = (T)CrmItemsFactory.GetCrmItem(typeof(T), CrmProxy.GetUserId());
            person.first_name = txtFirstName.Text;
            person.last_name = txtLastName.Text;
            person.account_name = txtAccount.Text;
            person.phone_work = txtPhone.Text;
            person.email1 = txtEmail.Text;
            person.description = txtDescription.Text;
            return Send(person, person.last_name);
        }
    }
}
