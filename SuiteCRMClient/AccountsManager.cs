/*
 * Looks up CRM accounts through the helper and returns each one as an id and name pair, newest
 * first. The search overload takes a name prefix. The other overload lists all accounts. Both
 * overloads share one conversion step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SyriBex.RESTObjects;

namespace SuiteCRMClient
{
    public class AccountsManager
    {
        private readonly CRMProxy _crmProxy;
        private clsSuiteCRMHelper clsSuiteCRMHelper;

        public AccountsManager(CRMProxy crmProxy)
        {
            this._crmProxy = crmProxy;
            this.clsSuiteCRMHelper = new clsSuiteCRMHelper(crmProxy);
        }

        public async Task<List<eNameValue>> FindAccounts(string val)
        {
            // Quotes are doubled so the value stays inside the literal, for example O'Brien gives
            // accounts.name LIKE 'O''Brien%'; null becomes empty, which matches every name.
            string query = "accounts.name LIKE '" + (val ?? string.Empty).Replace("'", "''") + "%'";
            // Errors from the helper propagate here, unlike the parameterless overload.
            var getEntryListResult =  await clsSuiteCRMHelper.GetEntryList("Accounts", query, "date_entered DESC", 0, false, new[] { "name", "id" });
            return getENameValues(getEntryListResult);
        }

        private List<eNameValue> getENameValues(eGetEntryListResult getEntryListResult)
        {
            List<eNameValue> lst = new List<eNameValue>();
            // A zero count yields an empty list without touching entry_list.
            if (getEntryListResult.result_count > 0)
                foreach (var singleresult in getEntryListResult.entry_list)
                {
                    string result_name = string.Empty;
                    string result_id = string.Empty;
                    result_name = clsSuiteCRMHelper.GetValueByKey(singleresult, "name");
                    result_id = clsSuiteCRMHelper.GetValueByKey(singleresult, "id");
                    // The record id goes into name and the display name into value.
                    lst.Add(new eNameValue() { name = result_id, value = result_name });
                }
            return lst;
        }

        public async Task<List<eNameValue>> FindAccounts()
        {
            // Any failure is swallowed and reported as null rather than an empty list.
            try
            {
                var getEntryListResult = await clsSuiteCRMHelper.GetEntryList("Accounts", "", "date_entered DESC", 0, false, new[] { "name", "id" });
                return getENameValues(getEntryListResult);
            }
            catch (Exception)
            { return null; }
        }
    }
}
