/*
 * An account record, read from and sent to the CRM with every value held as a plain string, so
 * phone numbers, addresses and the website are neither checked nor formatted here.
 */
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    public class Account : CrmEntity
    {
        /// <summary>
        /// The given userId becomes assigned_user_id, not id; id stays null until set.
        /// </summary>
        public Account(string userId, IOutlookItem outlookItem = null) : base(userId, outlookItem)
        {
        }

        public string name { get; set; }
        public string account_type { get; set; }
        public string industry { get; set; }
        public string phone_office { get; set; }
        public string phone_fax { get; set; }
        public string phone_mobile_c { get; set; }
        public string email1 { get; set; }
        public string website { get; set; }
        public string billing_address_street { get; set; }
        public string billing_address_city { get; set; }
        public string billing_address_state { get; set; }
        public string billing_address_postalcode { get; set; }
        public string billing_address_country { get; set; }
        public string description { get; set; }
    }
}
