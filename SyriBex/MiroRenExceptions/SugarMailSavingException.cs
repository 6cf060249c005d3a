using System;

namespace SyriBex.MiroRenExceptions
{
    /// <summary>
    /// Exception raised when email could not be saved to Outlook/Sugar 
    /// </summary>
    public class SugarMailSavingException: SugarException
    {
        /// <summary>
        /// The message names only the CRM copy, even though the summary also mentions Outlook.
        /// </summary>
        public SugarMailSavingException():
            base(MessagesConfig.UnableToSaveMailToCrm)
        {
        }
    }
}
