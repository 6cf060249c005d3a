using System;

namespace SyriBex.MiroRenExceptions
{
    /// <summary>
    /// Exception raised when email refreshing procedure failed
    /// </summary>
    public class SugarEmailRefreshingException: SugarException
    {
        /// <summary>
        /// The message is fixed, and no constructor accepts an inner exception, so the cause is not
        /// carried.
        /// </summary>
        public SugarEmailRefreshingException() : 
            base(MessagesConfig.UnableToRefreshSugar)
        {
        }
    }
}
