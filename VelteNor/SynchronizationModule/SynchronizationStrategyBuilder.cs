/*
 * Builds a SynchronizationStrategy for each CRM module, holding the module name, the pairs of CRM
 * field and mail client item property, and one comparison rule made of fields. Each public method
 * builds new lists and tokens on every call, so a caller may change a returned strategy without
 * affecting any other. GetSynchronizationStrategy picks the method through a fixed table of eight
 * item types. Contacts, leads and targets share one person mapping and one rule; only contacts add
 * a home phone.
 */
using System;
using System.Collections.Generic;
using SolmeDor.Configs;
using SyriBex.Entities.OUTLOOK;
using SyriBex.Strategies;

namespace VelteNor.SynchronizationModule
{
    /// <summary>
    /// The synchronisation strategy of each module: which CRM field goes to which mail client item
    /// property, and which fields pair records that have no common id yet.
    /// </summary>
    public static class SynchronizationStrategyBuilder
    {
        /// <summary>
        /// The values are method groups, so each lookup builds a new strategy instead of sharing
        /// one.
        /// </summary>
        private static readonly Dictionary<Type, Func<SynchronizationStrategy>> ByOutlookType = new Dictionary<Type, Func<SynchronizationStrategy>>
        {
            { typeof(OutlookAppointment), GetAppointmentSynchronizationStrategy },
            { typeof(OutlookCall), GetCallsSynchronizationStrategy },
            { typeof(OutlookNote), GetNoteSynchronizationStrategy },
            { typeof(OutlookTask), GetTaskSynchronizationStrategy },
            { typeof(OutlookAccount), GetAccountsSynchronizationStrategy },
            { typeof(OutlookContact), GetContactSynchronizationStrategy },
            { typeof(OutlookLead), GetLeadsSynchronizationStrategy },
            { typeof(OutlookTarget), GetTargetsSynchronizationStrategy },
        };

        /// <summary>
        /// The strategy for a mail client item type, e.g. OutlookCall gives the calls strategy.
        /// </summary>
        public static SynchronizationStrategy GetSynchronizationStrategy(Type outlookType)
        {
            // A type missing from the table makes the indexer throw KeyNotFoundException. A listed
            // type's builder runs on every call.
            return ByOutlookType[outlookType]();
        }

        public static SynchronizationStrategy GetAppointmentSynchronizationStrategy()
        {
            // Meetings pass subject and start together as the two fields of their rule.
            return strategy(CrmModulesConfig.Meetings.Plural,
                new[] { map("name", "Subject"), map("date_start", "Start"), map("date_end", "End"), map("location", "Location"), map("description", "Body") },
                map("name", "Subject"), map("date_start", "Start"));
        }

        public static SynchronizationStrategy GetCallsSynchronizationStrategy()
        {
            // Duration comes from the CRM's duration_minutes field; the rule is the same as for
            // meetings.
            return strategy(CrmModulesConfig.Calls.Plural,
                new[] { map("name", "Subject"), map("date_start", "Start"), map("duration_minutes", "Duration"), map("description", "Body") },
                map("name", "Subject"), map("date_start", "Start"));
        }

        public static SynchronizationStrategy GetNoteSynchronizationStrategy()
        {
            // Notes carry only subject and body, and their rule is the subject alone.
            return strategy(CrmModulesConfig.Notes.Plural,
                new[] { map("name", "Subject"), map("description", "Body") },
                map("name", "Subject"));
        }

        public static SynchronizationStrategy GetTaskSynchronizationStrategy()
        {
            // The CRM's priority goes to the item's Importance; tasks are compared on subject
            // only.
            return strategy(CrmModulesConfig.Tasks.Plural,
                new[] { map("name", "Subject"), map("status", "Status"), map("priority", "Importance"), map("date_start", "StartDate"), map("date_due", "DueDate"), map("description", "Body") },
                map("name", "Subject"));
        }

        public static SynchronizationStrategy GetAccountsSynchronizationStrategy()
        {
            var mapping = new List<MappingToken>
            {
                map("name", "CompanyName"), map("email1", "Email1Address"), map("phone_office", "BusinessTelephoneNumber"),
                map("phone_mobile_c", "MobileTelephoneNumber"), map("phone_fax", "BusinessFaxNumber"), map("website", "WebPage"),
                map("billing_address_street", "BusinessAddressStreet"), map("billing_address_city", "BusinessAddressCity"),
                map("billing_address_state", "BusinessAddressState"), map("billing_address_postalcode", "BusinessAddressPostalCode"),
                map("billing_address_country", "BusinessAddressCountry"), map("description", "Body")
            };
            // Accounts are compared on company name alone. Their mapping uses billing address
            // fields and phone_mobile_c, unlike the person mapping.
            return strategy(CrmModulesConfig.Accounts.Plural, mapping.ToArray(), map("name", "CompanyName"));
        }

        public static SynchronizationStrategy GetContactSynchronizationStrategy()
        {
            var mapping = personMapping();
            // Index 8 is phone_fax's slot, so the home phone lands between mobile and fax.
            // Reordering personMapping changes where it lands.
            mapping.Insert(8, map("phone_home", "HomeTelephoneNumber"));
            return strategy(CrmModulesConfig.Contacts.Plural, mapping.ToArray(), personRule());
        }

        public static SynchronizationStrategy GetLeadsSynchronizationStrategy()
        {
            // Leads and targets use the shared mapping unchanged.
            return strategy(CrmModulesConfig.Leads.Plural, personMapping().ToArray(), personRule());
        }

        public static SynchronizationStrategy GetTargetsSynchronizationStrategy()
        {
            return strategy(CrmModulesConfig.Targets.Plural, personMapping().ToArray(), personRule());
        }

        /// <summary>
        /// Contacts, leads and targets are all people kept as contact items.
        /// </summary>
        private static List<MappingToken> personMapping()
        {
            // A new list on each call, so the insert in GetContactSynchronizationStrategy never
            // reaches leads or targets.
            return new List<MappingToken>
            {
                map("first_name", "FirstName"), map("last_name", "LastName"), map("title", "JobTitle"), map("department", "Department"),
                map("account_name", "CompanyName"), map("email1", "Email1Address"), map("phone_work", "BusinessTelephoneNumber"),
                map("phone_mobile", "MobileTelephoneNumber"), map("phone_fax", "BusinessFaxNumber"),
                map("primary_address_street", "BusinessAddressStreet"), map("primary_address_city", "BusinessAddressCity"),
                map("primary_address_state", "BusinessAddressState"), map("primary_address_postalcode", "BusinessAddressPostalCode"),
                map("primary_address_country", "BusinessAddressCountry"), map("description", "Body")
            };
        }

        private static MappingToken[] personRule()
        {
            // People are compared on first name, last name and the first e-mail address.
            return new[] { map("first_name", "FirstName"), map("last_name", "LastName"), map("email1", "Email1Address") };
        }

        /// <summary>
        /// rule is params, so one or more tokens become a single ComparationRule in the map.
        /// </summary>
        private static SynchronizationStrategy strategy(string module, MappingToken[] mapping, params MappingToken[] rule)
        {
            // The mapping array is copied into a new list.
            return new SynchronizationStrategy
            {
                Module = module,
                PropertiesMapping = new List<MappingToken>(mapping),
                ComparationRules = new ComparationRulesMap { new ComparationRule(rule) }
            };
        }

        private static MappingToken map(string crmKey, string outlookKey)
        {
            // The CRM key comes first and the mail client property second.
            return new MappingToken(crmKey, outlookKey);
        }
    }
}
