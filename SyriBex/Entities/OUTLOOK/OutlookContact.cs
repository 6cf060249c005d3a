namespace SyriBex.Entities.OUTLOOK
{
    /// <summary>
    /// A contact item of the CRM contacts folder.
    /// </summary>
    public class OutlookContact : OutlookPerson
    {
        public OutlookContact(object olItem) : base(olItem)
        {
        }

        public string HomeTelephoneNumber { get; set; }
    }
}
