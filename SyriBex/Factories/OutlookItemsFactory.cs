using System;
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Factories
{
    public static class OutlookItemsFactory
    {
        /// <summary>
        /// A new item of the given mail client item type over olItem, or over nothing when olItem
        /// is null (an item still to be created in the mail client).
        /// </summary>
        public static IOutlookItem GetOutlookItem(Type type, object olItem)
        {
            return (IOutlookItem)Activator.CreateInstance(type, olItem);
        }
    }
}
