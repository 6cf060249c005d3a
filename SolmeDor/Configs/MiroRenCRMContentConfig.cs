/*
 * Window titles and labels built by prefixing AddInName, so each title reads as the add-in name, a
 * colon and an action.
 */
using System;

namespace SolmeDor.Configs
{
    public static class MiroRenCRMContentConfig
    {
        public static String AddInName = "ElrorenCRM";

        /// <summary>
        /// These initializers read AddInName during type initialization, which works because it is
        /// declared above them. Reassigning AddInName later does not rebuild any title.
        /// </summary>
        public static String CreateAccountTitle = AddInName + ": " + "Create Account";
        public static String CreateBugTitle = AddInName + ": " + "Create Bug";
        public static String CreateCaseTitle = AddInName + ": " + "Create Case";
        public static String CreateCallTitle = AddInName + ": " + "Create Call";
        public static String SelectAccountTitle = AddInName + ": " + "Select Account";
        public static String CreateOpportunityTitle = AddInName + ": " + "Create Opportunity";

        public static String CreateContactTitle = AddInName + ": " + "Create Contact";
        public static String CreateLeadTitle = AddInName + ": " + "Create Lead";
        public static String CreateTargetTitle = AddInName + ": " + "Create Target";

        public static String CreateMeetingTitle = AddInName + ": " + "Create Meeting";

        /// <summary>
        /// The archive texts put AddInName after the phrase instead of prefixing it with a colon
        /// like the titles.
        /// </summary>
        public static String ArchiveLabel = "Use the form below to find records in " + AddInName;
        public static String ArchiveTitle = "Archive to " + AddInName;

        public static String CustomModuleTitle = AddInName + ": " + "Custom Modules";

        public static String AddressBookTitle = AddInName + ": " + "Address Book";

        public static String AutoUpdateCenterTitle = AddInName + ": " + "Autoupdate Center";

        public static String RecordInfo = AddInName + ": " + "Record Information";
    }
}
