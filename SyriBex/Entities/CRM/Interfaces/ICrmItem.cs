using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM.Interfaces
{
    /// <summary>
    /// A CRM record that can be paired with a mail client item. Dates are the CRM's UTC MySQL
    /// strings.
    /// </summary>
    public interface ICrmItem : IObnelioCrmEntity
    {
        string id { get; set; }
        string date_entered { get; set; }
        string date_modified { get; set; }

        /// <summary>
        /// Copies this record's field values into target; target keeps its own mail client item.
        /// </summary>
        void Clone(ICrmItem target);

        /// <summary>
        /// The mail client item this record was built from, or null.
        /// </summary>
        IOutlookItem GetOutlookItem();
    }
}
