/*
 * An email address record with two address fields, email_address and email_address_caps, which
 * nothing here keeps in step.
 */
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    public class EmailAddress : CrmEntity
    {
        public EmailAddress(string userId, IOutlookItem outlookItem = null) : base(userId, outlookItem)
        {
        }

        public string email_address { get; set; }
        public string email_address_caps { get; set; }
    }
}
