/*
 * Answers permission questions by looking a module up by exact name in the proxy's session access
 * list. The view and edit checks also require the proxy to report an active session. Record
 * creation is checked against the module configuration.
 */
using SolmeDor.Configs;
using System.Linq;
using SyriBex.RESTObjects;


namespace SuiteCRMClient
{
    public class AccessChecker
    {
        private readonly CRMProxy _crmProxy;

        public AccessChecker(CRMProxy crmProxy)
        {
            this._crmProxy = crmProxy;
        }

        public bool CheckEditModuleAccess(string module)
        {
            // A module absent from the list yields false, never an exception.
            var moduleAccess = _crmProxy.CrmUserSession.ModulesAccessList
                .FirstOrDefault(x => x.Name == module);
            if (moduleAccess != null)
                return moduleAccess.edit && _crmProxy.IsActive();
            return false;
        }

        public bool CheckViewModuleAccess(string module)
        {
            var moduleAccess = _crmProxy.CrmUserSession.ModulesAccessList
                .FirstOrDefault(x => x.Name == module);

            if (moduleAccess != null)
                return moduleAccess.view && _crmProxy.IsActive();

            return false;
        }
        
        /// <summary>
        /// True only with edit rights and a config entry whose Plural matches the access name and
        /// whose Singular equals key.
        /// </summary>
        public bool GetEnabledValueForAddRecord(string key, ModuleAccess moduleAccess)
        {
            var module = CrmModulesConfig.ModuleEntries
                .FirstOrDefault(x => x.Plural == moduleAccess.Name);
            return moduleAccess.edit && module != null && module.Singular == key;
        }
    }
}
