using System;

namespace SyriBex.MiroRenExceptions
{
    /// <summary>
    /// Exception which is raised when session is expired
    /// </summary>
    public class SugarSessionExpiredException: SugarException
    {
        /// <summary>
        /// Callers can catch this type on its own to trigger a relogin instead of a generic error.
        /// </summary>
        public SugarSessionExpiredException() :
            base(MessagesConfig.SessionExpiredMessage)
        {
        }
    }
}
