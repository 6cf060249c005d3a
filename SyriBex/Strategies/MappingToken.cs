namespace SyriBex.Strategies
{
    /// <summary>
    /// Pairs a CRM field with the mail client item property of the same meaning.
    /// </summary>
    public class MappingToken
    {
        public MappingToken(string crmKey, string outlookKey)
        {
            CrmKey = crmKey;
            OutlookKey = outlookKey;
        }

        public string CrmKey { get; private set; }
        public string OutlookKey { get; private set; }
    }
}
