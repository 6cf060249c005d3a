using System;

namespace SyriBex.Entities.OUTLOOK.Interfaces
{
    /// <summary>
    /// A mail client item seen through the fields the CRM synchronises. EntryID holds the CRM id
    /// the item is marked with, not the mail client's own id.
    /// </summary>
    public interface IOutlookItem
    {
        string EntryID { get; set; }
        DateTime CreationTime { get; set; }
        DateTime LastModificationTime { get; set; }

        /// <summary>
        /// The mail client's own item behind this one, or null for an item not yet created there.
        /// </summary>
        object GetOlItem();
    }
}
