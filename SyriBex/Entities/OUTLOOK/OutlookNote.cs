/*
 * Holds a note's subject and body, named as the mail client item's properties.
 */
namespace SyriBex.Entities.OUTLOOK
{
    public class OutlookNote : OutlookItem
    {
        public OutlookNote(object olItem) : base(olItem)
        {
        }

        public string Subject { get; set; }
        public string Body { get; set; }
    }
}
