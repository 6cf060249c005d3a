namespace SyriBex.Common
{
    /// <summary>
    /// A CRM file that is downloaded to Path only when needed; Id is the CRM note holding it.
    /// </summary>
    public interface ILazyDownloading
    {
        string Id { get; }
        string Path { get; }
    }
}
