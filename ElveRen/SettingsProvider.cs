/*
 * Creates the settings object and, when its UpdateSettings flag is set, calls Upgrade, clears the
 * flag and saves. Any error is logged, and the settings are returned regardless.
 */
using System;
using Utils;

namespace ElveRen
{
    public class SettingsProvider
    {
        public clsSettings GetSettings()
        {
            clsSettings settings = new clsSettings();
            try
            {
                if (settings.UpdateSettings)
                {
                    settings.Upgrade();
                    settings.UpdateSettings = false;
                    settings.Save();
                }
            }
            catch (Exception ex)
            {
                Logger.Exception<SettingsProvider>("prepare settings error", ex);
            }

            return settings;
        }
    }
}
