/*
 * A task record. Unlike Appointment and Call, it has a due date instead of an end date and
 * duration, and it adds a priority; both dates are plain strings.
 */
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    /// <summary>
    /// A record of the Tasks module.
    /// </summary>
    public class CrmTask : CrmEntity
    {
        public CrmTask(string userId, IOutlookItem outlookItem = null) : base(userId, outlookItem)
        {
        }

        public string name { get; set; }
        public string status { get; set; }
        public string priority { get; set; }
        public string date_start { get; set; }
        public string date_due { get; set; }
        public string description { get; set; }
    }
}
