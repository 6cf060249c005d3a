/*
 * Static add-in settings: required module names, a minimum refresh interval, the REST path, the
 * update center address and local names.
 */
using System;
using Utils;

namespace SolmeDor.Configs
{
    public static class MiroRenCRMAddInConfig
    {
        public static String[] RequiredModules = new string[]
            {
                "Contacts", "Leads", "Accounts", "Bugs", "Opportunities", "Cases", "Calls"
            };

        public static int MinSentMailRefreshCheckingInterval = 1;

        public static String RestPath = "service/crmDMSMobile/rest.php";

        public static String WebFolderParameter = EnvironementHelper.GetBranch();

        /// <summary>
        /// Depends on WebFolderParameter being set first, which holds because static fields
        /// initialize in textual order. The branch from EnvironementHelper becomes the last path
        /// segment.
        /// </summary>
        public static String UpdatingCenterUrl = string.Format("https://app.desktop.updates.example/outlook/{0}", WebFolderParameter);

        public static String TemporaryPath = @"\ElveRenTemp";

        public static String InspectorPanelName = "ElrorenCRM";
    }
}
