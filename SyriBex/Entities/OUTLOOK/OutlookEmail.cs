/*
 * Holds a mail item's subject under the mail client's property name.
 */
namespace SyriBex.Entities.OUTLOOK
{
    public class OutlookEmail : OutlookItem
    {
        public OutlookEmail(object olItem) : base(olItem)
        {
        }

        public string Subject { get; set; }
    }
}
