/*
 * An opportunity record. amount and date_closed are strings like every field here, so they are not
 * parsed or checked in this class.
 */
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    public class Opportunity : CrmEntity
    {
        public Opportunity(string userId, IOutlookItem outlookItem = null) : base(userId, outlookItem)
        {
        }

        public string name { get; set; }
        /// <summary>
        /// The account is named by id and by name, and the two are set separately.
        /// </summary>
        public string account_id { get; set; }
        public string account_name { get; set; }
        public string sales_stage { get; set; }
        public string amount { get; set; }
        public string date_closed { get; set; }
        public string description { get; set; }
    }
}
