/*
 * A call record; it has the same timing fields as Appointment, with direction in place of
 * location.
 */
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    public class Call : CrmEntity
    {
        public Call(string userId, IOutlookItem outlookItem = null) : base(userId, outlookItem)
        {
        }

        public string name { get; set; }
        public string direction { get; set; }
        public string status { get; set; }
        /// <summary>
        /// date_start, date_end and duration_minutes are independent strings, so changing one
        /// leaves the others as they were.
        /// </summary>
        public string date_start { get; set; }
        public string date_end { get; set; }
        public string duration_minutes { get; set; }
        public string description { get; set; }
    }
}
