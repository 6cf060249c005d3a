namespace SyriBex.MiroRenExceptions
{
    /// <summary>
    /// Raised when web login has failed
    /// </summary>
    public class SugarWebLoginException: SugarException
    {
        /// <summary>
        /// The caller's detail follows a colon and space. A null message leaves the text ending in
        /// ": ".
        /// </summary>
        public SugarWebLoginException(string message) : 
            base(MessagesConfig.WebLoginHasFailed + ": " + message)
        {
        }
    }
}
