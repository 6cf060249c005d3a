/*
 * Keeps six CRM folder display names as reassignable static strings and gathers them into one set
 * for fast membership checks.
 */
using System.Collections.Generic;

namespace SolmeDor.Configs
{
    public class CRMFoldersNamesConfig
    {
        public static string ElrorenContacts = "Elroren CRM Contacts";
        public static string ElrorenLeads = "Elroren CRM Leads";
        public static string ElrorenTargets = "Elroren CRM Targets";
        public static string ElrorenAccounts = "Elroren CRM Accounts";
        public static string ElrorenCalendar = "Elroren CRM Calendar";
        public static string ElrorenTasks = "Elroren CRM Tasks";


        /// <summary>
        /// The static constructor fills this set once from the field values at that moment, so
        /// reassigning a name field later leaves the set unchanged. The setter is public, so
        /// callers can replace the whole set.
        /// </summary>
        public static HashSet<string> Names { get; set; }

        static CRMFoldersNamesConfig()
        {
            Names = new HashSet<string>();
            Names.Add(ElrorenAccounts);
            Names.Add(ElrorenCalendar);
            Names.Add(ElrorenContacts);
            Names.Add(ElrorenLeads);
            Names.Add(ElrorenTargets);
            Names.Add(ElrorenTasks);
        }

    }
}
