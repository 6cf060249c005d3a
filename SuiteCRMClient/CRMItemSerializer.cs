/*
 * Builds CRM item objects of a requested type and fills their public properties from CRM field
 * data using reflection. Each item is first created by CrmItemsFactory with the current user id
 * taken from the proxy. Any property marked with OutlookCrmIgnoreAttribute is left as the factory
 * set it. One overload reads named fields out of an entry through the helper, using a property map
 * the caller supplies. The other takes name/value pairs and builds that map itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Utils;
using SyriBex.Attributes;
using SyriBex.Entities.CRM.Interfaces;
using SyriBex.Factories;
using SyriBex.RESTObjects;

namespace SuiteCRMClient
{
    public class CRMItemSerializer
    {
        private readonly CRMProxy _crmProxy;
        private clsSuiteCRMHelper clsSuiteCRMHelper;

        public CRMItemSerializer(CRMProxy crmProxy)
        {
            _crmProxy = crmProxy;
            clsSuiteCRMHelper=new clsSuiteCRMHelper(_crmProxy);
        }

        /// <summary>
        /// Every name in fields must be a key of properties, or the indexer throws
        /// KeyNotFoundException. The value is set as returned, so SetValue throws if its type
        /// cannot be assigned to the property.
        /// </summary>
        public T Deserialize<T>(eEntryValue entry, Dictionary<string, PropertyInfo> properties, string[] fields) where T : ICrmItem
        {
            T item = (T) CrmItemsFactory.GetCrmItem(typeof(T), _crmProxy.GetUserId());


            foreach (var field in fields)
            {
                var val = clsSuiteCRMHelper.GetValueByKey(entry, field);
                PropertyInfo property = properties[field];
                if (property.GetCustomAttributes(typeof(OutlookCrmIgnoreAttribute)).Count() == 0)
                {
                    property.SetValue(item, val);
                }
            }
            if (EnvironementHelper.IsExeInDebugMode())Logger.Message<CRMItemSerializer>($"Deserializing item: {item.DumpJson()}");
            return item;
        }

        public T Deserialize<T>(eNameValue[] nameValues) where T : ICrmItem
        {
            T item = (T)CrmItemsFactory.GetCrmItem(typeof(T), _crmProxy.GetUserId());
            // The map is keyed by exact, case-sensitive property name.
            var properties = typeof(T).GetProperties().ToDictionary(x=>x.Name);

            foreach (var field in nameValues)
            {
                // Pair names that match no property are skipped silently, whereas the other
                // overload throws on them.
                if (!properties.ContainsKey(field.name))continue;
                var val = field.value;
                PropertyInfo property = properties[field.name];
                if (property.GetCustomAttributes(typeof(OutlookCrmIgnoreAttribute)).Count() == 0)
                {
                    property.SetValue(item, val);
                }
            }

            return item;
        }
    }
}
