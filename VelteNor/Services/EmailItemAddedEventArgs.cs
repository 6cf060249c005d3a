namespace VelteNor.Services
{
    /// <summary>
    /// A mail item that was saved in the CRM, and the CRM email's id.
    /// </summary>
    public class EmailItemAddedEventArgs : System.EventArgs
    {
        public object Item { get; set; }
        public string RecordId { get; set; }
    }
}
