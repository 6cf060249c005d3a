/*
 * A user record. As with every CrmEntity, the constructor's userId fills assigned_user_id, not id.
 */
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    public class User : CrmEntity
    {
        public User(string userId, IOutlookItem outlookItem = null) : base(userId, outlookItem)
        {
        }

        public string user_name { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
    }
}
