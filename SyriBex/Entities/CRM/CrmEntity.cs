/*
 * Base of every record type here: the constructor stores the given user as assigned_user_id and
 * keeps the mail client item, and Clone copies field values into another record by reflection.
 */
using System.Linq;
using SyriBex.Entities.CRM.Interfaces;
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    /// <summary>
    /// Base of the CRM records. Every public property is a CRM field: the serializers send and
    /// read all of them.
    /// </summary>
    public abstract class CrmEntity : ICrmItem
    {
        /// <summary>
        /// A private field rather than a property, so Clone never copies it and each target keeps
        /// its own item.
        /// </summary>
        private readonly IOutlookItem _outlookItem;

        protected CrmEntity(string userId, IOutlookItem outlookItem = null)
        {
            assigned_user_id = userId;
            _outlookItem = outlookItem;
        }

        public string id { get; set; }
        public string date_entered { get; set; }
        public string date_modified { get; set; }
        public string assigned_user_id { get; set; }

        public void Clone(ICrmItem target)
        {
            var targetType = target.GetType();
            // Only public properties with both a getter and a setter are copied. For example, Lead
            // into Contact copies id, the dates, assigned_user_id and the CrmPerson fields, but
            // skips status, category_c and lead_source because Contact has no properties with
            // those names.
            foreach (var property in GetType().GetProperties().Where(x => x.CanRead && x.CanWrite))
            {
                var targetProperty = targetType.GetProperty(property.Name);
                if (targetProperty != null && targetProperty.CanWrite)
                {
                    // Values are copied as they are, nulls included, so a target field is cleared
                    // wherever the source's field is null.
                    targetProperty.SetValue(target, property.GetValue(this));
                }
            }
        }

        public IOutlookItem GetOutlookItem()
        {
            return _outlookItem;
        }
    }
}
