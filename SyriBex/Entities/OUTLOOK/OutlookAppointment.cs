/*
 * Carries a meeting's synchronised fields, each named as on the mail client item.
 */
using System;

namespace SyriBex.Entities.OUTLOOK
{
    /// <summary>
    /// A calendar item carrying the meetings category.
    /// </summary>
    public class OutlookAppointment : OutlookItem
    {
        /// <summary>
        /// With a non-null item, the base reads that item's creation and modification times.
        /// </summary>
        public OutlookAppointment(object olItem) : base(olItem)
        {
        }

        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Location { get; set; }
        public string Body { get; set; }
    }
}
