namespace SyriBex.RESTObjects
{
    /// <summary>
    /// The error shape the CRM answers with.
    /// </summary>
    public class eErrorValue
    {
        public string name { get; set; }
        public string number { get; set; }
        public string description { get; set; }
    }
}
