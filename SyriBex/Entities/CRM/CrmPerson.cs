/*
 * Gathers the name, company, contact and primary address fields shared by Contact, Lead and
 * Target. Because all three get them from this class, Clone between any two of them always carries
 * these values across. Everything is held as a plain string, so no format is enforced.
 */
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    /// <summary>
    /// The fields of the modules of people: contacts, leads and targets.
    /// </summary>
    public abstract class CrmPerson : CrmEntity
    {
        protected CrmPerson(string userId, IOutlookItem outlookItem = null) : base(userId, outlookItem)
        {
        }

        public string first_name { get; set; }
        public string last_name { get; set; }
        public string title { get; set; }
        public string department { get; set; }
        /// <summary>
        /// The account is kept only as text here; Contact adds account_id for a link by id.
        /// </summary>
        public string account_name { get; set; }
        public string email1 { get; set; }
        public string phone_work { get; set; }
        public string phone_mobile { get; set; }
        public string phone_fax { get; set; }
        public string primary_address_street { get; set; }
        public string primary_address_city { get; set; }
        public string primary_address_state { get; set; }
        public string primary_address_postalcode { get; set; }
        public string primary_address_country { get; set; }
        public string description { get; set; }
    }
}
