namespace SyriBex.Entities.OUTLOOK
{
    /// <summary>
    /// A contact item of the CRM targets folder.
    /// </summary>
    public class OutlookTarget : OutlookPerson
    {
        public OutlookTarget(object olItem) : base(olItem)
        {
        }
    }
}
