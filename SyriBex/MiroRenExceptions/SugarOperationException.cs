using System;

namespace SyriBex.MiroRenExceptions
{
    /// <summary>
    /// Exception raised when operation (primaryly file upload/download fail)
    /// </summary>
    public class SugarOperationException: SugarException
    {
        public SugarOperationException() : 
            base(MessagesConfig.UnableToFinishOperation)
        {
        }

        /// <summary>
        /// The cause is kept as InnerException, so callers can show the fixed message and still log
        /// the cause.
        /// </summary>
        public SugarOperationException(Exception ex):
            base(MessagesConfig.UnableToFinishOperation, ex)
        {
        }
    }
}
