/*
 * Fixed option lists for CRM record fields such as bug, case, opportunity and call attributes.
 * They are held as observable collections, so anything bound to them receives change
 * notifications.
 */
using System;
using System.Collections.ObjectModel;

namespace SolmeDor.Configs
{
    /// <summary>
    /// Each list is a single shared static instance, so adding or removing an item changes the
    /// options for every user of that list in the process.
    /// </summary>
    public static class MiroRenCRMAddFieldsOptionsConfig
    {
        public static ObservableCollection<String> BugPriorities = new ObservableCollection<string> { "Urgent", "High", "Medium", "Low" };
        public static ObservableCollection<String> BugTypes = new ObservableCollection<string> { "Defect", "Feature"};
        public static ObservableCollection<String> BugStatuses = new ObservableCollection<string> { "New", "Assigned", "Closed", "Pending", "Rejected"};
        /// <summary>
        /// The leading empty string gives bug source a blank choice, and it is the only list here
        /// that has one.
        /// </summary>
        public static ObservableCollection<String> BugSources = new ObservableCollection<string> { "", "Internal", "Forum", "Web", "Email"};

        public static ObservableCollection<String> CasePriorities = new ObservableCollection<string> { "High", "Medium", "Low" };
        public static ObservableCollection<String> CaseStatuses = new ObservableCollection<string> { "New", "Assigned", "Closed","Pending", "Rejected", "Duplicate" };
        public static ObservableCollection<String> CaseTypes = new ObservableCollection<string> { "Administration", "Product", "User" };

        /// <summary>
        /// Sales stages are listed in pipeline order, ending with the two closed outcomes.
        /// </summary>
        public static ObservableCollection<String> OpportunitySalesStages = new ObservableCollection<string> { "Prospecting", "Qualification", "Needs Analysis", "Value Proposition", "Id. Decision Makers", "Perception Analysis", "Proposal/Price Quote", "Negotiation/Review", "Closed Won", "Closed Lost" };

        public static ObservableCollection<String> CallDirections = new ObservableCollection<string> { "Inbound", "Outbound" };

        public static ObservableCollection<String> CallStatuses = new ObservableCollection<string> { "Planned", "Held", "Not Held" };
    }
}
