/*
 * Carries a company contact's synchronised fields. Each property is named exactly as the mail
 * client item's own, so renaming one breaks the by-name copy.
 */
namespace SyriBex.Entities.OUTLOOK
{
    /// <summary>
    /// A contact item of the CRM accounts folder, standing for a company.
    /// </summary>
    public class OutlookAccount : OutlookItem
    {
        /// <summary>
        /// A null item stands for one still to be created, and its times then stay
        /// DateTime.MinValue.
        /// </summary>
        public OutlookAccount(object olItem) : base(olItem)
        {
        }

        public string CompanyName { get; set; }
        public string Email1Address { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string WebPage { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessAddressCity { get; set; }
        public string BusinessAddressState { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string Body { get; set; }
    }
}
