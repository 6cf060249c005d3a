/*
 * Reads and writes CRM records of one entity type T through a CRMProxy. The constructor fills two
 * static per-type caches: T's public properties, and the plural module name taken from
 * CrmModulesConfig. SetRecord and FindItems both look up that module name by type. SetRecord
 * serializes one entity into name/value pairs and sends a single set-entry call. FindItems pages
 * through get-entry-list results, deserializing each page and reporting percentage progress, and
 * Cancel forwards to the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Utils;
using SolmeDor.Configs;
using SyriBex;
using SyriBex.Entities.CRM.Interfaces;
using SyriBex.RESTObjects;
using SyriBex.MiroRenExceptions;


namespace SuiteCRMClient
{
    public class RecordsManager<T> where T : IObnelioCrmEntity, ICrmItem
    {
        private readonly CRMProxy _crmProxy;
        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each
        /// RecordsManager&lt;T&gt; has its own pair of dictionaries, each holding at most the
        /// single key typeof(T).
        /// </summary>
        private static Dictionary<Type, string> _modulesCache = new Dictionary<Type, string>();
        private static Dictionary<Type, Dictionary<string, PropertyInfo>> _propertiesCache = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
        private clsSuiteCRMHelper clsSuiteCRMHelper;
        private readonly Type _type = typeof (T);

        public RecordsManager(CRMProxy crmProxy)
        {
            _crmProxy = crmProxy;
            clsSuiteCRMHelper = new clsSuiteCRMHelper(_crmProxy);

            if (!_propertiesCache.ContainsKey(_type))
            {
                // Keyed by property name; if T exposed two public properties with the same name,
                // ToDictionary would throw ArgumentException.
                Dictionary<string, PropertyInfo> properties = _type.GetProperties().ToDictionary(x => x.Name);
                _propertiesCache.Add(_type, properties);
            }

            if (!_modulesCache.ContainsKey(_type))
            {
                ModuleInfo moduleInfo = CrmModulesConfig.ModuleEntries.FirstOrDefault(x => x.CrmItemType == _type);
                if (moduleInfo != null)
                {
                    // When no module entry matches T nothing is cached, and the
                    // _modulesCache[_type] lookups in SetRecord and FindItems then throw
                    // KeyNotFoundException.
                    _modulesCache.Add(_type, moduleInfo.Plural);
                }
            }
        }

        public async Task<OperationResultContainer> SetRecord(T entity)
        {
            string moduleName = _modulesCache[_type];
            OperationResultContainer result = new OperationResultContainer();
            try
            {
                string userId = _crmProxy.GetUserId();
                var serializer = new EntitiesSerializer(_crmProxy);
                List<eNameValue> data = serializer.Serialize(entity, userId, moduleName);
                // Appended after serialization, so the pair goes with every entity sent.
                data.Add(new eNameValue() {name = "update_date_modified", value = "0"});
            
                eNameValue[] parameters = data.ToArray();
                eSetEntryResult res = await clsSuiteCRMHelper.SetEntry(moduleName, parameters);
                result.ResultString = res.id;
                // A server-reported error does not throw: the id is kept and Error becomes "id:
                // description".
                if (res.error != null)
                {
                    result.Error = res.id + ": " + res.error.description;
                }
            }
            catch (Exception exception)
            {
                // These exception types propagate to the caller. Any other failure is logged and
                // turned into a result with an empty ResultString and the exception message as
                // Error.
                if (exception is ThreadAbortException || exception is OperationCanceledException || exception is SugarServerErrorException)
                {
                    throw;
                }
                Logger.Message<object>("set record error: " + exception.Message);
                result = new OperationResultContainer
                {
                    ResultString = "",
                    Error = exception.Message
                };
            }
            return result;
        }

        public async Task<List<T>> FindItems (string where, object[] link_name_to_fields_array_value = null, Action<int> progressListener = null)
        {
            Dictionary<string, PropertyInfo> properties = _propertiesCache[_type];
            // Every public property name of T is requested as a field.
            string[] fields = properties.Keys.ToArray();
            return await FindItems(where, properties, fields, progressListener);
        }

        public async Task<List<T>> FindItems(string where, Dictionary<string, PropertyInfo> properties, string[] fields, Action<int> progressListener = null)
        {
            try
            {
                Func<eEntryValue, T> deserializeHandler = null;

                List<T> items = new List<T>();
                string moduleName = _modulesCache[_type];
                // The first page starts at offset 0, newest entries first.
                eGetEntryListResult currentBuffer = await clsSuiteCRMHelper.GetEntryList(moduleName, where, "date_entered DESC", 0, false, fields);
                reportProgress(progressListener, currentBuffer);
                CRMItemSerializer serializer = new CRMItemSerializer(_crmProxy);
                // Paging stops at the first page with no results. Each later request starts at the
                // previous page's next_offset.
                while (currentBuffer.result_count > 0)
                {
                    // This blocks the calling thread for one second per non-empty page, before the
                    // page is deserialized.
                    Thread.Sleep(1000);
                    CancellationRaiser.MayBeAborted(this);

                    // The deserializing delegate is created on the first page and reused for the
                    // rest.
                    items.AddRange(currentBuffer.entry_list.Select(deserializeHandler ?? (deserializeHandler = value => serializer.Deserialize<T>(value, properties, fields))));
                    currentBuffer = await clsSuiteCRMHelper.GetEntryList(moduleName, where, "date_entered DESC", currentBuffer.next_offset, false, fields);
                    reportProgress(progressListener, currentBuffer);
                }
                return items;
            }
            catch (Exception exception)
            {
                // A cancellation propagates to the caller; any other failure is logged and returns
                // null rather than a partial list.
                if (exception is OperationCanceledException)
                {
                    throw;
                }
                Logger.Exception<RecordsManager<T>>("find items error", exception, true);
                return null;
            }
        }

        public void Cancel()
        {
            clsSuiteCRMHelper.Cancel();
        }

        private static void reportProgress(Action<int> progressListener, eGetEntryListResult buffer)
        {
            if (progressListener != null)
            {
                // The percentage is rounded down. For example, next_offset 40 with total_count 150
                // gives floor(26.67) = 26. A total_count of zero reports 100 and avoids dividing
                // by zero.
                progressListener(buffer.total_count > 0
                    ? (int)Math.Floor(100.0 * buffer.next_offset / buffer.total_count)
                    : 100);
            }
        }
    }
}
