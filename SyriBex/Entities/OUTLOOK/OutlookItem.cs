using System;
using SyriBex.Entities.OUTLOOK.Interfaces;
using Utils;

namespace SyriBex.Entities.OUTLOOK
{
    /// <summary>
    /// Base of the mail client items as the synchronisation sees them. Property names equal the
    /// mail client item's own, so values are copied between the two by name.
    /// </summary>
    public abstract class OutlookItem : IOutlookItem
    {
        private readonly object _olItem;

        /// <summary>
        /// Built over an existing item, the times are read from it; without one they stay
        /// DateTime.MinValue.
        /// </summary>
        protected OutlookItem(object olItem)
        {
            _olItem = olItem;
            if (olItem != null)
            {
                var comHelper = new COMHelper();
                CreationTime = (DateTime)comHelper.GetProperty(olItem, "CreationTime");
                LastModificationTime = (DateTime)comHelper.GetProperty(olItem, "LastModificationTime");
            }
        }

        public string EntryID { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastModificationTime { get; set; }

        public object GetOlItem()
        {
            return _olItem;
        }
    }
}
