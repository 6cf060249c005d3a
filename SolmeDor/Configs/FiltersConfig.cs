/*
 * Compile-time constant CRM field names used as filter keys for each module.
 */
namespace SolmeDor.Configs
{
    public class FiltersConfig
    {
        public const string AccountsTypeFilter = "account_type";
        /// <summary>
        /// Calls, meetings, tasks and leads all share the field name status, so only the module
        /// tells these filters apart.
        /// </summary>
        public const string CallsStatusFilter = "status";
        public const string CallsDirectionFilter = "direction";
        public const string MeetingsStatusFilter = "status";
        public const string TasksStatusFilter = "status";
        public const string LeadsStatusFilter = "status";
        public const string LeadsCategoryFilter = "category_c";
        
    }
}
