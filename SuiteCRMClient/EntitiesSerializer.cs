/*
 * Converts CRM entity objects to and from flat name/value forms by reflecting over their public
 * properties. Both serialize methods pass each non-null property value through a conversion looked
 * up by property name and module, then add an assigned_user_id entry holding the given user id.
 * DeserializeFromDictionary goes the other way: it builds a new item through the factory and sets
 * each property from the dictionary by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Utils;
using SyriBex.Entities.OUTLOOK.Interfaces;
using SyriBex.Factories;
using SyriBex.RESTObjects;

namespace SuiteCRMClient
{
    public class EntitiesSerializer
    {
        private readonly CRMProxy _crmProxy;
        public EntitiesSerializer(CRMProxy crmProxy)
        {
            _crmProxy = crmProxy;
        }
        public List<eNameValue> Serialize<T>(T entity, string userId, string module)
        {
            // The runtime type is used here, so properties declared on a derived type are
            // included; SerializeToDictionary uses typeof(T) and sees only the declared type's
            // properties.
            var type = entity.GetType();
            var propInfo = type.GetProperties();
            var colNameVal = propInfo.Select(x =>
            {
                var name = x.Name;
                var propertyValue = x.GetValue(entity);
                var contractModify=ConvertationModule.BeforeCmsSendingConfig.GetContract(x.Name, module);
                // A null property becomes an empty string and never reaches the conversion.
                string value = propertyValue == null ? string.Empty : contractModify(propertyValue).ToString();
                return new eNameValue { name = name, value = value };
            });
            // The user entry is appended after all property entries. If the type has its own
            // assigned_user_id property, the list ends up with two entries of that name.
            return new List<eNameValue>(colNameVal) { new eNameValue { name = "assigned_user_id", value = userId } };
        }
        public Dictionary<string, string> SerializeToDictionary<T>(T entity, string userId, string module)
        {
            var propInfo = typeof(T).GetProperties();
            var colNameVal = propInfo.ToDictionary(x => x.Name, x =>
            {
                var propertyValue = x.GetValue(entity);
                var contractModify = ConvertationModule.BeforeCmsSendingConfig.GetContract(x.Name, module);
                return propertyValue == null ? string.Empty : contractModify(propertyValue).ToString();
            });
            // Because this is a collection initializer, it calls Add, so a type with its own
            // assigned_user_id property makes this throw an ArgumentException for the duplicate
            // key.
            return new Dictionary<string, string>(colNameVal) { { "assigned_user_id", userId } };
        }
        public T DeserializeFromDictionary<T>(Dictionary<string, string> dictionary)
        {
            var type=typeof(T);
            // The item is created with the proxy's current user id before any property is set.
            var deserializedValue=CrmItemsFactory.GetCrmItem(type, _crmProxy.GetUserId(), null);
            var propInfo = type.GetProperties();
            foreach (var item in propInfo)
            {
                try
                {
                    // Properties with no key in the dictionary are set to an empty string. A
                    // property whose set throws is skipped and keeps the value the factory gave
                    // it.
                    if (dictionary.ContainsKey(item.Name)) new COMHelper().SetProperty(deserializedValue, item.Name, dictionary[item.Name]);
                    else new COMHelper().SetProperty(deserializedValue, item.Name, "");
                }
                catch (Exception e) {}
            }

            return (T)deserializedValue;
        }
    }
}
