/*
 * A bug record whose priority, type, status and source are free strings; nothing in this class
 * limits them to particular values.
 */
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    public class Bug : CrmEntity
    {
        public Bug(string userId, IOutlookItem outlookItem = null) : base(userId, outlookItem)
        {
        }

        public string name { get; set; }
        public string priority { get; set; }
        public string type { get; set; }
        public string status { get; set; }
        public string source { get; set; }
        public string description { get; set; }
    }
}
