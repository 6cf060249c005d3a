/*
 * Describes the CRM modules the code works with, each as a plural name, a singular name and an
 * entity type. All of them are collected into one list for iteration.
 */
using System.Collections.Generic;
using SyriBex;
using SyriBex.Entities;

namespace SolmeDor.Configs
{
    public class CrmModulesConfig
    {
        /// <summary>
        /// Plural is the value other configs key on; CrmCategoriesConfig, for example, maps these
        /// Plural values to category labels.
        /// </summary>
        public static ModuleInfo Contacts = new ModuleInfo("Contacts", "Contact", typeof(SyriBex.Entities.CRM.Contact));
        public static ModuleInfo Cases = new ModuleInfo("Cases", "Case", typeof(SyriBex.Entities.CRM.Case));
        public static ModuleInfo Leads = new ModuleInfo("Leads", "Lead", typeof(SyriBex.Entities.CRM.Lead));
        /// <summary>
        /// The plural here is Prospects while the field and singular say Target, so lookups by
        /// plural must use Prospects.
        /// </summary>
        public static ModuleInfo Targets = new ModuleInfo("Prospects", "Target", typeof(SyriBex.Entities.CRM.Target));
        public static ModuleInfo Accounts = new ModuleInfo("Accounts", "Account", typeof(SyriBex.Entities.CRM.Account));
        public static ModuleInfo Tasks = new ModuleInfo("Tasks", "Task", typeof(SyriBex.Entities.CRM.CrmTask));
        public static ModuleInfo Calls = new ModuleInfo("Calls", "Call", typeof(SyriBex.Entities.CRM.Call));
        /// <summary>
        /// Meetings maps to the Appointment entity type rather than a type named after meetings.
        /// </summary>
        public static ModuleInfo Meetings = new ModuleInfo("Meetings", "Meeting", typeof(SyriBex.Entities.CRM.Appointment));
        public static ModuleInfo Notes = new ModuleInfo("Notes", "Note", typeof(SyriBex.Entities.CRM.Note));
        public static ModuleInfo Emails = new ModuleInfo("Emails", "Email", typeof(SyriBex.Entities.CRM.Email));
        public static ModuleInfo EmailAddresses = new ModuleInfo("EmailAddresses", "Email Address", typeof(SyriBex.Entities.CRM.EmailAddress));
        public static ModuleInfo Users = new ModuleInfo("Users", "User", typeof(SyriBex.Entities.CRM.User));
        public static ModuleInfo Bugs = new ModuleInfo("Bugs", "Bug", typeof(SyriBex.Entities.CRM.Bug));
        public static ModuleInfo Opportunities = new ModuleInfo("Opportunities", "Opportunity", typeof(SyriBex.Entities.CRM.Opportunity));

        /// <summary>
        /// The static constructor adds all fourteen modules in the order of its Add calls,
        /// beginning with Cases. The setter is public, so callers can replace the list after
        /// initialization.
        /// </summary>
        public static List<ModuleInfo> ModuleEntries { get; set; }

        static CrmModulesConfig()
        {
            ModuleEntries = new List<ModuleInfo>();
            ModuleEntries.Add(Cases);
            ModuleEntries.Add(Contacts);
            ModuleEntries.Add(Leads);
            ModuleEntries.Add(Targets);
            ModuleEntries.Add(Accounts);
            ModuleEntries.Add(Tasks);
            ModuleEntries.Add(Calls);
            ModuleEntries.Add(Meetings);
            ModuleEntries.Add(Notes);
            ModuleEntries.Add(Emails);
            ModuleEntries.Add(EmailAddresses);
            ModuleEntries.Add(Users);
            ModuleEntries.Add(Bugs);
            ModuleEntries.Add(Opportunities);
        }

    }
}
