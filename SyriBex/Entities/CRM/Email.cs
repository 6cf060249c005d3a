/*
 * An email record. The to, cc and bcc recipients are each a single string, and the body is held
 * only as HTML in description_html. created_by is kept apart from the inherited assigned_user_id.
 */
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    public class Email : CrmEntity
    {
        public Email(string userId, IOutlookItem outlookItem = null) : base(userId, outlookItem)
        {
        }

        public string name { get; set; }
        public string message_id { get; set; }
        public string description_html { get; set; }
        public string from_addr_name { get; set; }
        public string to_addrs_names { get; set; }
        public string cc_addrs_names { get; set; }
        public string bcc_addrs_names { get; set; }
        public string type { get; set; }
        public string status { get; set; }
        public string date_sent { get; set; }
        public string created_by { get; set; }
    }
}
