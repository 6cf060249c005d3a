using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Utils;

namespace ElveRen.MailSync
{
    public static class EmailsExtractor
    {
        /// <summary>
        /// The first e-mail address in a text such as "Ann &lt;ann@example.com&gt;", or "" when
        /// there is none.
        /// </summary>
        public static string Extract(string text)
        {
            return EmailAddressesHelper.SeparateEmails(text).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// The sender's e-mail address, or "" when the mail names none.
        /// </summary>
        public static string GetSender(MailItem mailItem)
        {
            return Extract(mailItem.SenderEmailAddress);
        }
    }
}
