/*
 * Creates one CRM e-mail address record per call, owned by the session's user, and reduces the
 * CRM's answer to a yes or no.
 */
using System.Threading.Tasks;
using SuiteCRMClient;
using SyriBex.Entities.CRM;

namespace VelteNor.Services
{
    /// <summary>
    /// Creates e-mail address records in the CRM.
    /// </summary>
    public class EmailAddressRegistrationService
    {
        private readonly CRMUsersession _crmUserSession;

        public EmailAddressRegistrationService(CRMUsersession crmUserSession)
        {
            _crmUserSession = crmUserSession;
        }

        /// <summary>
        /// True when the CRM created the record.
        /// </summary>
        public async Task<bool> RegisterEmailAddress(string address)
        {
            var emailAddress = new EmailAddress(_crmUserSession.UserId)
            {
                email_address = address,
                email_address_caps = address.ToUpperInvariant()
            };
            var result = await new RecordsManager<EmailAddress>(_crmUserSession).SetRecord(emailAddress).ConfigureAwait(false);
            // Success needs both a returned id and no error text.
            return !string.IsNullOrEmpty(result.ResultString) && string.IsNullOrEmpty(result.Error);
        }
    }
}
