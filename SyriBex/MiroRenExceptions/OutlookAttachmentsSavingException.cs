/*
 * Derives from Exception, not SugarException, so handlers catching SugarException miss it; its
 * message is AttachmentsDownloadingError.
 */
using System;

namespace SyriBex.MiroRenExceptions
{
    public class OutlookAttachmentsSavingException : Exception
    {
        public OutlookAttachmentsSavingException() : 
            base(MessagesConfig.AttachmentsDownloadingError)
        {
        }
    }
}
