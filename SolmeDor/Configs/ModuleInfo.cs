/*
 * Plain record pairing a module's plural and singular names with the entity type for its items;
 * all three properties stay settable after construction.
 */
using System;

namespace SolmeDor.Configs
{
    public class ModuleInfo
    {
        public String Plural { get; set; }
        public String Singular { get; set; }
        public Type CrmItemType { get; set; }

        public ModuleInfo(String plural, String singular, Type crmItemType)
        {
            this.Plural = plural;
            this.Singular = singular;
            this.CrmItemType = crmItemType;
        }
    }
}
