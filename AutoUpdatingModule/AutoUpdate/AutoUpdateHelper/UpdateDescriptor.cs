/*
 * Carries the result of one update check: the conflicting file paths, the installer and
 * bootstrapper URLs and the feed version. AskForUpdate copies these onto the given Updater and
 * opens its download confirmation window, but only when there is at least one conflict. With none,
 * it does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Utils;

namespace AutoUpdatingModule.AutoUpdate.AutoUpdateHelper
{
    public class UpdateDescriptor
    {
        private readonly List<string> _conflicts;
        private readonly string _version;
        private readonly string _installerUrl;
        private readonly string _bootstrapperUrl;

        /// <summary>
        /// The conflicts list is stored as given and must not be null, because HasConflicts and
        /// AskForUpdate both read its Count.
        /// </summary>
        public UpdateDescriptor(List<string> conflicts, string installerUrl, string bootstrapperUrl, string version)
        {
            _conflicts = conflicts;
            _version = version;
            _bootstrapperUrl = bootstrapperUrl;
            _installerUrl = installerUrl;
        }

        public string Version
        {
            get { return _version; }
        }

        public bool HasConflicts
        {
            get { return _conflicts.Count > 0; }
        }

        public void AskForUpdate(Updater updater, IWin32Window window)
        {
            if (_conflicts.Count > 0)
            {
                try
                {
                    updater.Version = _version;
                    updater.Conflicts = _conflicts;
                    updater.InstallerUrl = _installerUrl;
                    updater.BootstrapperUrl = _bootstrapperUrl;
                    updater.DownloadConfirmationWindow.Open(_version, window);
                }
                catch (Exception e)
                {
                    // The failure is logged and then rethrown, so the caller still sees the
                    // exception.
                    Logger.Exception<UpdatesChecker>("Unable to start update", e, true);
                    throw;
                }
            }
        }
    }
}
