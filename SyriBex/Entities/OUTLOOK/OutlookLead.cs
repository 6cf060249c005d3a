namespace SyriBex.Entities.OUTLOOK
{
    /// <summary>
    /// A contact item of the CRM leads folder.
    /// </summary>
    public class OutlookLead : OutlookPerson
    {
        public OutlookLead(object olItem) : base(olItem)
        {
        }
    }
}
