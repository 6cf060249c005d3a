using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElveRen.LocalStore;
using SolmeDor.Configs;
using SyriBex.RESTObjects;
using Utils;

namespace SuiteCRMClient
{
    /// <summary>
    /// One login of one user at one CRM address: the session id, the user's id, time zone offset
    /// and module rights, and the user's local preferences. An empty id means not logged in.
    /// </summary>
    public class CRMUsersession
    {
        internal const int LoginTimeout = 50000;

        public CRMUsersession(CRMProxy crmProxy, string url, string userName, string password, string sessionId)
        {
            CrmProxy = crmProxy;
            ElrorenCrmDomain = url;
            ElrorenCrmUsername = userName;
            ElrorenCrmPassword = password;
            id = sessionId;
            UserId = string.Empty;
            ModulesAccessList = new List<ModuleAccess>();
            Uri uri;
            // The REST path is resolved against the address, so it must end with a slash.
            if (Uri.TryCreate((url ?? "").TrimEnd('/') + "/", UriKind.Absolute, out uri))
            {
                CrmUri = uri;
            }
            clsSuiteCRMHelper.LastProxy = crmProxy;
        }

        /// <summary>
        /// A session stands for its proxy where a proxy is asked for.
        /// </summary>
        public static implicit operator CRMProxy(CRMUsersession session)
        {
            return session?.CrmProxy;
        }

        public CRMProxy CrmProxy { get; private set; }
        public string id { get; set; }
        public string UserId { get; private set; }
        public string ElrorenCrmUsername { get; private set; }
        public string ElrorenCrmPassword { get; private set; }
        public string ElrorenCrmDomain { get; private set; }
        public Uri CrmUri { get; private set; }
        public TimeSpan UserTimeZoneOffset { get; private set; }
        public List<ModuleAccess> ModulesAccessList { get; private set; }
        public IPreferences Preferences { get; private set; }

        public bool IsActive()
        {
            return !string.IsNullOrEmpty(id);
        }

        public bool CheckEditModuleAccess(string module)
        {
            return ModulesAccessList.Any(x => x.Name == module && x.edit);
        }

        public bool CheckViewModuleAccess(string module)
        {
            return ModulesAccessList.Any(x => x.Name == module && x.view);
        }

        /// <summary>
        /// Logs in with the session's address, user name and password, then reads the user's id,
        /// time zone offset and module rights. A failed login leaves the session inactive and is
        /// only reported through the proxy's OnLoggedIn, with Success false.
        /// </summary>
        public async Task Login()
        {
            CrmProxy.BeforeLogin?.Invoke(this, EventArgs.Empty);
            var loggedIn = new LoggedInEventArgs { Domain = ElrorenCrmDomain, User = ElrorenCrmUsername, Password = ElrorenCrmPassword };
            try
            {
                var restClient = new RestClient(CrmProxy);
                var credentials = new { username = ElrorenCrmUsername, password = ElrorenCrmPassword, remember = true };
                var login = await restClient.GetResponse<Login>("login", new { credentials }, LoginTimeout).ConfigureAwait(false);
                id = login.SessionID;
                UserId = await restClient.GetResponse<string>("get_user_id", new { session = id }).ConfigureAwait(false);
                UserTimeZoneOffset = await restClient.GetResponse<TimeSpan>("get_user_timezone_offset", new { session = id }).ConfigureAwait(false);
                ModulesAccessList = await restClient.GetResponse<List<ModuleAccess>>("get_modules_access", new { session = id }).ConfigureAwait(false);
                Preferences = new PreferencesProvider().GetStorage(PathConfig.GetStorageFolderForUser(ElrorenCrmDomain, UserId));
                loggedIn.Success = true;
                Logger.DidLogin<CRMUsersession>(ElrorenCrmUsername, ElrorenCrmDomain);
            }
            catch (Exception exception)
            {
                Logger.Exception<CRMUsersession>("login error", exception);
                id = string.Empty;
                UserId = string.Empty;
                ModulesAccessList = new List<ModuleAccess>();
            }
            CrmProxy.OnLoggedIn?.Invoke(this, loggedIn);
        }

        /// <summary>
        /// Ends the session at the CRM; the session is inactive afterwards even when the CRM
        /// cannot be reached. The proxy's OnLoggedIn then reports Success false.
        /// </summary>
        public async Task LogOut()
        {
            try
            {
                if (IsActive())
                {
                    await new RestClient(CrmProxy).GetResponse<object>("logout", new { session = id }).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                Logger.Exception<CRMUsersession>("logout error", exception);
            }
            id = string.Empty;
            ModulesAccessList = new List<ModuleAccess>();
            CrmProxy.OnLoggedIn?.Invoke(this, new LoggedInEventArgs { Domain = ElrorenCrmDomain, User = ElrorenCrmUsername });
        }
    }
}
