using System.Collections.Generic;

namespace SyriBex.Common
{
    /// <summary>
    /// A CRM record to bring into the mail client, with the files attached to it.
    /// </summary>
    public class CrmItemToSyncContainer<T>
    {
        public T Item { get; set; }
        public IEnumerable<ILazyDownloading> Files { get; set; } = new List<ILazyDownloading>();
    }
}
