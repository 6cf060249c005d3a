using System;

namespace SyriBex.Entities.OUTLOOK
{
    /// <summary>
    /// A task item of the CRM tasks folder; Status is the status text and Importance 0 (low)
    /// to 2 (high).
    /// </summary>
    public class OutlookTask : OutlookItem
    {
        public OutlookTask(object olItem) : base(olItem)
        {
        }

        public string Subject { get; set; }
        public string Status { get; set; }
        public int Importance { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public string Body { get; set; }
    }
}
