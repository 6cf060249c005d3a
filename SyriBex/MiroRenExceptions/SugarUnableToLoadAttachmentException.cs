namespace SyriBex.MiroRenExceptions
{
    /// <summary>
    /// Raised when sugarClient has failed to load Attachment
    /// </summary>
    public class SugarUnableToLoadAttachmentException : SugarException
    {
        /// <summary>
        /// The message is fixed, and no inner exception is carried.
        /// </summary>
        public SugarUnableToLoadAttachmentException() : 
            base(MessagesConfig.UnableToLoadAttachment)
        {
        }
    }
}
