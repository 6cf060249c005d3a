using System;

namespace SyriBex.Entities.OUTLOOK
{
    /// <summary>
    /// A calendar item carrying the calls category.
    /// </summary>
    public class OutlookCall : OutlookItem
    {
        public OutlookCall(object olItem) : base(olItem)
        {
        }

        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public int Duration { get; set; }
        public string Body { get; set; }
    }
}
