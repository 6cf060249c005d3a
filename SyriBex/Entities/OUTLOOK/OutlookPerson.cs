/*
 * Holds the fields shared by contacts, leads and targets, each named as the mail client contact
 * item's property so values copy by name. The subclasses add only their own extra fields.
 */
namespace SyriBex.Entities.OUTLOOK
{
    /// <summary>
    /// A contact item standing for a person: a contact, lead or target.
    /// </summary>
    public abstract class OutlookPerson : OutlookItem
    {
        /// <summary>
        /// Only the person subclasses build it, passing the wrapped item, or null for an item not
        /// yet created.
        /// </summary>
        protected OutlookPerson(object olItem) : base(olItem)
        {
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string JobTitle { get; set; }
        public string Department { get; set; }
        public string CompanyName { get; set; }
        public string Email1Address { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessAddressCity { get; set; }
        public string BusinessAddressState { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string Body { get; set; }
    }
}
