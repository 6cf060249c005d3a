using System;
using System.Threading.Tasks;

namespace SyriBex.Common
{
    /// <summary>
    /// How CRM records of one kind are read and put into the mail client.
    /// </summary>
    public interface IItemsImporterStrategy<T>
    {
        /// <summary>
        /// Records are inserted in the order of this value, earliest first.
        /// </summary>
        Func<T, DateTime> OrderingExpression { get; set; }

        /// <summary>
        /// The related records to read with each record when IncludeRelationships is on.
        /// </summary>
        object[] RelationshipParameter { get; set; }

        string[] Fields { get; set; }
        bool IncludeRelationships { get; set; }

        /// <summary>
        /// True when the record was put into the mail client.
        /// </summary>
        Task<bool> Insert(CrmItemToSyncContainer<T> crmItemContainer);
    }
}
