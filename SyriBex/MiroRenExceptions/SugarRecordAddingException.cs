using System;

namespace SyriBex.MiroRenExceptions
{
    /// <summary>
    /// Exception raised when record could not be added
    /// </summary>
    public class SugarRecordAddingException: SugarException
    {
        /// <summary>
        /// The message is fixed, and no inner exception can be attached.
        /// </summary>
        public SugarRecordAddingException(): 
            base(MessagesConfig.UnableToAddRecord)
        {
        }
    }
}
