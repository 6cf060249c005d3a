/*
 * Builds static lookup tables between CRM module plural names and category labels, plus a numeric
 * color for each category. The reverse table is derived from the forward one, and the color table
 * is filled separately.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolmeDor.Configs
{
    public class CrmCategoriesConfig
    {
        public static Dictionary<string, string> ModuleToCategory = new Dictionary<string, string>();
        public static Dictionary<string, string> CategoryToModule = new Dictionary<string, string>();
        public static Dictionary<string, int> CategoryToColor = new Dictionary<string, int>();

        static CrmCategoriesConfig()
        {
            #region ModuleToCategory 

            // Keys come from CrmModulesConfig, which is initialized on first access here. Targets
            // contributes its plural Prospects, not Targets. A repeated key would make Add throw
            // inside the static constructor.
            ModuleToCategory.Add(CrmModulesConfig.Contacts.Plural, "Elroren CRM Contacts");
            ModuleToCategory.Add(CrmModulesConfig.Leads.Plural, "Elroren CRM Leads");
            ModuleToCategory.Add(CrmModulesConfig.Targets.Plural, "Elroren CRM Targets");
            ModuleToCategory.Add(CrmModulesConfig.Accounts.Plural, "Elroren CRM Accounts");
            ModuleToCategory.Add(CrmModulesConfig.Tasks.Plural, "Elroren CRM Tasks");
            ModuleToCategory.Add(CrmModulesConfig.Calls.Plural, "Elroren CRM Calls");
            ModuleToCategory.Add(CrmModulesConfig.Meetings.Plural, "Elroren CRM Meetings");
            ModuleToCategory.Add(CrmModulesConfig.Notes.Plural, "Elroren CRM Notes");
            ModuleToCategory.Add(CrmModulesConfig.Emails.Plural, "Elroren CRM Emails");
            
            #endregion

            // Inverting requires every category label to be unique. A duplicate value makes
            // ToDictionary throw, and because this runs in the static constructor, the class then
            // fails with TypeInitializationException on every use.
            CategoryToModule = ModuleToCategory.ToDictionary(x => x.Value, x => x.Key);

            #region CategoryToColor
            // Color entries are keyed by literal labels rather than read from ModuleToCategory, so
            // a renamed label must be changed in both regions or the color lookup misses.
            CategoryToColor.Add("Elroren CRM Contacts",8);
            CategoryToColor.Add("Elroren CRM Leads", 8);
            CategoryToColor.Add("Elroren CRM Targets", 8);
            CategoryToColor.Add("Elroren CRM Accounts", 8);
            CategoryToColor.Add("Elroren CRM Tasks",5);
            CategoryToColor.Add("Elroren CRM Calls", 1);
            CategoryToColor.Add("Elroren CRM Meetings", 23);
            CategoryToColor.Add("Elroren CRM Notes", 8);
            CategoryToColor.Add("Elroren CRM Emails", 8);
            #endregion
        }
    }
}
