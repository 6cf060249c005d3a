/*
 * A contact: the CrmPerson fields plus an account link by id and a home phone.
 */
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    public class Contact : CrmPerson
    {
        public Contact(string userId, IOutlookItem outlookItem = null) : base(userId, outlookItem)
        {
        }

        public string account_id { get; set; }
        public string phone_home { get; set; }
    }
}
