using System;

namespace SyriBex.MiroRenExceptions
{
    /// <summary>
    /// Exception raised when account lading process fails
    /// </summary>
    public class SugarAccountLoadingException: SugarException
    {
        /// <summary>
        /// The message is fixed text with no inner exception, so the underlying cause is lost.
        /// </summary>
        public SugarAccountLoadingException() : 
            base(MessagesConfig.UnableToLoadAccounts)
        {
        }
    }
}
