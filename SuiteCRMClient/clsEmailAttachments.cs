namespace SuiteCRMClient
{
    /// <summary>
    /// A file attached to a CRM email. The content is held as raw bytes; it is Base64-encoded only
    /// on the wire.
    /// </summary>
    public class clsEmailAttachments
    {
        public string DisplayName { get; set; }
        public byte[] FileContentInBase64String { get; set; }
    }
}
