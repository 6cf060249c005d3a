using System;
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Factories
{
    public static class CrmItemsFactory
    {
        /// <summary>
        /// A new, empty record of the given CRM type assigned to the user, paired with the mail
        /// client item it is built from, if any.
        /// </summary>
        public static object GetCrmItem(Type type, string userId, IOutlookItem outlookItem = null)
        {
            return Activator.CreateInstance(type, userId, outlookItem);
        }
    }
}
