/*
 * Static progress and status texts, grouped by area. The groups cover fetching items from each
 * side, the add-in update cycle, missing record details, filter notices, and general startup and
 * synchronization. All of them are reassignable fields rather than constants.
 */
namespace SolmeDor.Configs
{
    public class MessagesConfig
    {
        public static string ResolvingNewOutlookItems = "Resolving New Outlook Items";
        public static string GetOutlookItemsMessage = "Receiving Outlook Information";
        public static string GetCRMItemsShortcutsMessage = "Receiving ElrorenCRM Information";
        public static string GetCRMItemsFullMessage = "Receiving ElrorenCRM Emails";

        public static string InstallerDownloading = "Downloading Installer";
        public static string BootstrapperDownloading = "Downloading Bootstrapper";
        public static string AddinIsUpToDate = "AddIn is up to date";
        public static string UpdatesAreAvailable = "New Updates Are Available";
        /// <summary>
        /// ClickToInstall is only a parenthetical fragment, while AutomaticallyUpdateIsDisabled
        /// carries its own parenthetical hint inside one string.
        /// </summary>
        public static string ClickToInstall = "(click to install)";
        public static string AutomaticallyUpdateIsDisabled = "Autoupdate is disabled (click to check)";
        public static string CheckForUpdates = "Checking for updates";
        public static string DownloadingInformation = "Downloading Information";
        public static string StartingInstallation = "Starting Installation Process";

        public static string NotEnoughInformationAboutRecord = "Not Enough Information About Record";

        public static string FiltersWorksDirection = "Filter will work only in synchronization From CRM to Outlook";

        /// <summary>
        /// The embedded newline splits this text over two lines wherever it is shown verbatim.
        /// </summary>
        public static string FiltersOptionsLoadingError = "Filters options was not loaded. \nPlease, check your connection and try again later.";

        public static string PreparingApplication = "Preparing Application";

        public static string Synchronizing = "Synchronizing";
    }
}
