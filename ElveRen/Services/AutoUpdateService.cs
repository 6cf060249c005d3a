/*
 * Checks for a newer release through AutoUpdater.NET and asks the user whether to install it.
 * Update subscribes a one-shot callback and starts the check. The callback records the new version
 * and offers the download. On every check except an instance's first, it also reports a failed
 * check or the lack of an update in a message box.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using AutoUpdaterDotNET;
using ElveRen.Properties;

namespace ElveRen.Services
{
    internal class AutoUpdateService
    {
        readonly string _appCastUrl;
        bool _showNotification;
                
        public AutoUpdateService()
        {
            // The settings value is joined to the file name with no separator, so it has to end
            // with one.
            _appCastUrl = Settings.Default.UpdateUrl + $"AutoUpdater.xml";
        }

        public void Update()
		{
            AutoUpdater.AppCastURL = _appCastUrl;
            Assembly engine = Assembly.GetExecutingAssembly();
            // The callback removes itself when it runs, so each Update call receives one result
            // even when Update is called again.
            AutoUpdater.CheckForUpdateEvent += this.CheckForUpdateEventCallback;
            AutoUpdater.Start(engine);
        }

        public static String NewProjectVersion = String.Empty;

        private void CheckForUpdateEventCallback(UpdateInfoEventArgs args)
        {
            AutoUpdater.CheckForUpdateEvent -= this.CheckForUpdateEventCallback;
            if (args != null && args.IsUpdateAvailable)
            {
                NewProjectVersion = args.CurrentVersion.ToString();
                DownloadUpdate(args);
            }

            // _showNotification starts false and is set to true below. The first check of an
            // instance therefore stays silent on failure or when there is no update, and later
            // checks show a message.
            if (_showNotification)
            {
                if (args == null)
                {
                    var msg = "There is a problem reaching update server. ";
                    MessageBox.Show(msg + Environment.NewLine + "Please check your internet connection and try again later.",
                        "ElrorenCRM: Update check failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (!args.IsUpdateAvailable)
                {
                    var msg = "There is no update available please try again later";
                    MessageBox.Show(msg,
                        "ElrorenCRM: No update available", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            _showNotification = true;
        }

        private void DownloadUpdate(UpdateInfoEventArgs args)
        {
            var msg = 
                string.Format("There is new version {0} available. {1}", args.CurrentVersion, Environment.NewLine) +
                string.Format("You are using version {0}. {1}", args.InstalledVersion, Environment.NewLine) +
                "Do you want to update the application now?";
            DialogResult result = MessageBox.Show(msg, "ElrorenCRM: Autoupdate Center",
                MessageBoxButtons.YesNo, MessageBoxIcon.Information);

            // Only a Yes answer starts the download. A download exception is shown with its type
            // name as the title instead of being passed on.
            if (result == DialogResult.Yes)
            {
                try
                {
                    AutoUpdater.DownloadUpdate();
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, exception.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
