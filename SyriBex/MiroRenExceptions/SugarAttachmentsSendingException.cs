using System;

namespace SyriBex.MiroRenExceptions
{
    /// <summary>
    /// Raised when attachments failed to send to Sugar
    /// </summary>
    public class SugarAttachmentsSendingException: SugarException
    {
        public SugarAttachmentsSendingException() :
            base(MessagesConfig.AttachmentsUploadingError)
        {
        }

        /// <summary>
        /// This overload keeps the original failure as InnerException, while the message stays the
        /// fixed user text.
        /// </summary>
        public SugarAttachmentsSendingException(Exception inner) :
            base(MessagesConfig.AttachmentsUploadingError, inner)
        {
        }

    }
}
