/*
 * Also derives from Exception directly and always carries the UnableToSaveMailToOutlook message.
 */
using System;

namespace SyriBex.MiroRenExceptions
{
    public class OutlookMailSavingException : Exception
    {
        public OutlookMailSavingException() : 
            base(MessagesConfig.UnableToSaveMailToOutlook)
        {
        }
    }
}
