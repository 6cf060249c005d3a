/*
 * Holds option lists for several CRM modules, such as meeting, call, task and lead statuses, call
 * directions, account types and lead categories, read from each module's field definitions. Load
 * runs on a thread-pool task and holds the semaphore, so only one load runs at a time. Each module
 * loader clears its lists, checks edit and view access, fetches the fields synchronously and
 * copies the named field's options. A failure in one module is logged and sets WithErrors, while
 * the other modules still load.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolmeDor.Configs;
using SyriBex.RESTObjects;

namespace SuiteCRMClient
{
    
    /// <summary>
    /// bag of option strings loaded from the crm, Thread safe
    /// </summary>
    public class FiltersBag
    {
        /// <summary>
        /// Represents error status of options loading
        /// If raised then one or more of options is Empty.
        /// </summary>
        public bool WithErrors = false;
        
        /// <summary>
        /// Thread safety 
        /// </summary>
        public Semaphore FilterSemaphore = new Semaphore(1,1);
        
        /// <summary>
        /// Loaders replace these references with new collections when a field is found. Code
        /// holding an earlier instance sees only the cleared list, so read the field again after
        /// Load finishes.
        /// </summary>
        public ObservableCollection<string> MeetingStatuses = new ObservableCollection<string>();
        public ObservableCollection<string> CallsStatuses = new ObservableCollection<string>();
        public ObservableCollection<string> CallsDirections = new ObservableCollection<string>();
        public ObservableCollection<string> TasksStatuses = new ObservableCollection<string>();
        public ObservableCollection<string> AccountsTypes = new ObservableCollection<string>();
        public ObservableCollection<string> LeadsStatuses = new ObservableCollection<string>();
        public ObservableCollection<string> LeadsCategories = new ObservableCollection<string>();
        private readonly CRMProxy _crmProxy;
        private clsSuiteCRMHelper clsSuiteCRMHelper;
        public FiltersBag(CRMProxy crmProxy)
        {
            _crmProxy = crmProxy;
            clsSuiteCRMHelper = new clsSuiteCRMHelper(_crmProxy);
        }
        
        /// <summary>
        /// The returned task completes after all loaders have run, or right away if the proxy is
        /// inactive. Await it before reading the lists or WithErrors.
        /// </summary>
        public Task Load(AccessChecker checker)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Reset once no other load is running, so only this load's errors set it.
                    FilterSemaphore.WaitOne();
                    WithErrors = false;
                    // On an inactive proxy the lists keep their previous contents and WithErrors
                    // stays false. The finally block still releases the semaphore.
                    if (!_crmProxy.IsActive()) return;
                    GetMeetingsFilters(checker);
                    GetCallsFilters(checker);
                    GetTasksFilters(checker);
                    GetAccountsFilters(checker);
                    GetLeadsFilters(checker);
                }
                catch (Exception e)
                {
                    // This catch only sees errors raised outside the per-module handlers, for
                    // example from the semaphore or the proxy check.
                    Utils.Logger.Exception<FiltersBag>("Options loading error", e);
                    WithErrors = true;
                }
                finally
                {
                    FilterSemaphore.Release();
                }
            });
        }

        private void GetMeetingsFilters(AccessChecker checker)
        {
            // The list is cleared before the access check. Without access it stays empty and
            // WithErrors is not set.
            MeetingStatuses.Clear();
            try
            {

                if (checker.CheckEditModuleAccess(CrmModulesConfig.Meetings.Plural) && checker.CheckViewModuleAccess(CrmModulesConfig.Meetings.Plural))
                {
                    // Result blocks this load task until the fields arrive. A failed fetch
                    // surfaces here as an AggregateException, which the catch below handles.
                    var meetingsFields = clsSuiteCRMHelper.GetFields(CrmModulesConfig.Meetings.Plural).Result;
                    var status = getField(meetingsFields, "status");
                    MeetingStatuses = setCollection(status, MeetingStatuses);
                }
            }
            catch (Exception e)
            {
                Utils.Logger.Exception<FiltersBag>("Meetings statuses error", e, true);
                WithErrors = true;
            }
        }
        private void GetCallsFilters(AccessChecker checker)
        {
            CallsStatuses.Clear();
            CallsDirections.Clear();
            try
            {

                if (checker.CheckEditModuleAccess(CrmModulesConfig.Calls.Plural) && checker.CheckViewModuleAccess(CrmModulesConfig.Calls.Plural))
                {
                    var callsFields = clsSuiteCRMHelper.GetFields(CrmModulesConfig.Calls.Plural).Result;
                    var status = getField(callsFields, "status");
                    CallsStatuses = setCollection(status, CallsStatuses);
                    // Direction is read from the same field list, so only one request is made for
                    // calls.
                    var direction = getField(callsFields, "direction");
                    CallsDirections = setCollection(direction, CallsDirections);
                }
            }
            catch (Exception e)
            {
                Utils.Logger.Exception<FiltersBag>("Calls statuses and directions error", e, true);
                WithErrors = true;
            }
        }
        
        private void GetLeadsFilters(AccessChecker checker)
        {
            LeadsStatuses.Clear();
            LeadsCategories.Clear();
            try
            {

                if (checker.CheckEditModuleAccess(CrmModulesConfig.Leads.Plural) && checker.CheckViewModuleAccess(CrmModulesConfig.Leads.Plural))
                {
                    var leadsFields = clsSuiteCRMHelper.GetFields(CrmModulesConfig.Leads.Plural).Result;
                    var status = getField(leadsFields, "status");
                    LeadsStatuses = setCollection(status, LeadsStatuses);
                    // The lead category field is looked up by the name "category_c".
                    var category = getField(leadsFields, "category_c");
                    LeadsCategories = setCollection(category, LeadsCategories);
                }
            }
            catch (Exception e)
            {
                Utils.Logger.Exception<FiltersBag>("Leads statuses and categories error", e, true);
                WithErrors = true;
            }
        }
        private void GetAccountsFilters(AccessChecker checker)
        {
            AccountsTypes.Clear();
            try
            {
                if (checker.CheckEditModuleAccess(CrmModulesConfig.Accounts.Plural) && checker.CheckViewModuleAccess(CrmModulesConfig.Accounts.Plural))
                {
                    var accountsFields = clsSuiteCRMHelper.GetFields(CrmModulesConfig.Accounts.Plural).Result;
                    var accountType = getField(accountsFields, "account_type");
                    AccountsTypes = setCollection(accountType, AccountsTypes);
                }
            }
            catch (Exception e)
            {
                Utils.Logger.Exception<FiltersBag>("Accounts statuses error", e, true);
                WithErrors = true;
            }
        }
        private void GetTasksFilters(AccessChecker checker)
        {
            TasksStatuses.Clear();
            try
            {
                if (checker.CheckEditModuleAccess(CrmModulesConfig.Tasks.Plural) && checker.CheckViewModuleAccess(CrmModulesConfig.Tasks.Plural))
                {
                    var tasksFields = clsSuiteCRMHelper.GetFields(CrmModulesConfig.Tasks.Plural).Result;
                    var status = getField(tasksFields, "status");
                    TasksStatuses = setCollection(status, TasksStatuses);
                }
            }
            catch (Exception e)
            {
                Utils.Logger.Exception<FiltersBag>("Tasks statuses error", e, true);
                WithErrors = true;
            }
        }
        /// <summary>
        /// Returns the first field whose name matches exactly, case-sensitively, or null if none
        /// does.
        /// </summary>
        private static eField getField(System.Collections.Generic.List<eField> fields, string name)
        {
            return fields.FirstOrDefault(x => x.name == name);
        }
        private static ObservableCollection<string> setCollection(eField field, ObservableCollection<string> collection)
        {
            // If the field is missing, the already-cleared collection is returned unchanged, or a
            // new one if it is null. Otherwise a new collection is copied from the field's
            // options, so options ["Planned","Held"] give a two-item list. Null Options make the
            // constructor throw, and the loader's catch handles that.
            return field == null ? collection ?? new ObservableCollection<string>() : new ObservableCollection<string>(field.Options);
        }
    }
}
