using System.Configuration;

namespace ElveRen
{
    /// <summary>
    /// The user's CRM login, kept between runs. UpdateSettings asks for settings of an earlier
    /// version to be taken over once.
    /// </summary>
    public sealed class clsSettings : ApplicationSettingsBase
    {
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpdateSettings
        {
            get { return (bool)this["UpdateSettings"]; }
            set { this["UpdateSettings"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CrmUrl
        {
            get { return (string)this["CrmUrl"]; }
            set { this["CrmUrl"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UserName
        {
            get { return (string)this["UserName"]; }
            set { this["UserName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }
    }
}
