/*
 * Holds the user-facing texts that the exception classes in this namespace pass to their base
 * constructors as messages.
 */
namespace SyriBex.MiroRenExceptions
{
    public class MessagesConfig
    {
        #region sugar
        /// <summary>
        /// The fields are static but not readonly, so each constructor reads the current value when
        /// the exception is created, and a reassignment only affects exceptions created after it.
        /// </summary>
        public static string UnableToLoadAccounts = "Unable to load accounts. Check your connection to server";
        public static string UnableToAddRecord = "Unable to add record. Check your connection to server";
        public static string UnableToFinishOperation = "Unable to finish operation. Check your connection to server";
        public static string UnableToSaveMailToCrm = "Unable to save copy in CRM";
        public static string UnableToSaveMailToOutlook = "Unable to save copy in Outlook";
        public static string AttachmentsUploadingError = "Mail is saved, but uploading attachments has failed";
        public static string AttachmentsDownloadingError = "Mail is saved, but downloading attachments has failed";
        public static string UnableToRefreshSugar = "Unable to refresh sent mails in CRM. Check your connection to server";
        public static string SessionExpiredMessage = "CRM session has expired. Need to relogin";
        public static string UnableToLoadAttachment = "Unable to load attached file from server";
        /// <summary>
        /// SugarWebLoginException appends a colon, a space and its own message text after this
        /// prefix.
        /// </summary>
        public static string WebLoginHasFailed = "Web login to CRM has failed";
        public static string AccessDenied = "Access Denied. You do not have access";
        #endregion
    }
}
