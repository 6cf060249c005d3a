/*
 * Merges a list of Outlook-side items with a list of CRM items in either direction. It decides
 * which side is newer at whole-second precision. MergeIn returns CRM items built from Outlook
 * items that are newer than their CRM match, and MergeOut returns Outlook items updated from CRM
 * items that are newer than their Outlook match. Matching in both directions uses isCopies: equal
 * ids, or agreement on every comparation-rule token after normalization. MergeOut first narrows
 * the CRM items with the type's sync filters.
 */
using SuiteCRMClient;
using static SuiteCRMClient.ConvertationModule;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Utils;
using SyriBex.Entities.CRM.Interfaces;
using SyriBex.Entities.OUTLOOK.Interfaces;
using SyriBex.Factories;
using SyriBex.Strategies;
using SyriBex.SynchronizationRanges;
using VelteNor.Helpers;

namespace ElveRen.OutlookOriented
{
    public class MergingHelper<TOutlook, TCrm>
        where TOutlook : class, IOutlookItem
        where TCrm : class, ICrmItem
    {
        /// <summary>
        /// Supplies the user id for new CRM items and the time-zone offset for UTC conversions.
        /// </summary>
        readonly CRMUsersession _crmUserSession;

        public MergingHelper(CRMUsersession crmUserSession)
        {
            _crmUserSession = crmUserSession;
        }

        /// <summary>
        /// For each Outlook item chosen by the setting, a CRM equivalent is found, or created from
        /// the item if none matches. A fresh CRM item is built from the Outlook item, and the fresh
        /// item is passed to Clone on the equivalent. The fresh item goes into the result only when
        /// the Outlook change time, converted to UTC, is later than its date_modified.
        /// </summary>
        public List<TCrm> MergeIn(List<TOutlook> outlookItems, List<TCrm> crmItems, SynchronizationStrategy strategy, AbstractSynchronizationSetting setting)
        {
            var type = typeof(TCrm);
            List<TCrm> result = new List<TCrm>();
            foreach (var outlookItem in setting.GetOutlookItems<TOutlook>(outlookItems))
            {
                // Only the first matching CRM item is used.
                var equivalent = crmItems.FirstOrDefault(x => isCopies(outlookItem, x, strategy));
                if (equivalent == null)
                {
                    equivalent = CrmItemsFactory.GetCrmItem(typeof(TCrm), _crmUserSession != null ? _crmUserSession.UserId : string.Empty, outlookItem) as TCrm;
                }
                else
                {
                    // When the Outlook object carries a CRM-id mark that differs from the matched
                    // id, the mark and EntryID are rewritten so that later runs match by id.
                    // Nothing is rewritten when GetOlItem returns null.
                    var olitem = outlookItem.GetOlItem();
                    if (olitem != null && OutlookItemsMarkingHelper.GetCRMIdMark(olitem) != equivalent.id)
                    {
                        outlookItem.EntryID = equivalent.id;
                        OutlookItemsMarkingHelper.SetCRMIdMark(olitem, equivalent.id, true);
                    }
                }
                TCrm newEquivalent = CrmItemsFactory.GetCrmItem(type, _crmUserSession != null ? _crmUserSession.UserId : string.Empty, outlookItem) as TCrm;
                equivalent.Clone(newEquivalent);
                DateTime crmModificationTime;
                // date_modified is parsed with the current culture. An empty value becomes
                // MinValue, so any Outlook time after that wins.
                if (!string.IsNullOrEmpty(newEquivalent.date_modified))
                {
                    crmModificationTime = DateTime.Parse(newEquivalent.date_modified, CultureInfo.CurrentCulture);
                }
                else
                {
                    crmModificationTime = DateTime.MinValue;
                }
                if (leftIsGreaterThanRight(outlookItem.LastModificationTime.LocalToUTCTime(_crmUserSession.UserTimeZoneOffset), crmModificationTime))
                {
                    EntityTokensConverter.ConvertFromOutlookToCrmToken(outlookItem, newEquivalent, strategy, _crmUserSession);
                    result.Add(newEquivalent);
                }
            }
            return result;
        }

        /// <summary>
        /// Compares date, then hour, minute and second, ignoring fractions of a second. For
        /// example, 10:15:30.9 against 10:15:30.1 is false, and 10:15:31.0 against 10:15:30.999 is
        /// true.
        /// </summary>
        private static bool leftIsGreaterThanRight(DateTime left, DateTime right)
        {
            if (left.Date > right.Date)
            {
                return true;
            }
            if(left.Date== right.Date&&left.Hour> right.Hour)
            {
                return true;
            }
            if(left.Date== right.Date&&left.Hour== right.Hour&&left.Minute> right.Minute)
            {
                return true;
            }
            if(left.Date== right.Date&&left.Hour== right.Hour&&left.Minute== right.Minute&&left.Second> right.Second)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each filtered CRM item, the first matching Outlook item is used, or a new empty one
        /// is created. EntryID is always set to the CRM id. The item is returned only when the CRM
        /// date_modified is later than the Outlook time in UTC. Its LastModificationTime is then
        /// set to the CRM time converted back to local time.
        /// </summary>
        public List<TOutlook> MergeOut(List<TOutlook> outlookItems, List<TCrm> crmItems, SynchronizationStrategy strategy, AbstractSynchronizationSetting setting, List<SyncFilterParameter> filters)
        {
            var type = typeof(TOutlook);
            var result = new List<TOutlook>();
            foreach (TCrm changedCrmItem in filter(setting.GetCrmItems<TCrm>(crmItems), filters))
            {
                var equivalent = outlookItems.FirstOrDefault(x => isCopies(x, changedCrmItem, strategy));
                if(equivalent == null)
                {
                    equivalent = OutlookItemsFactory.GetOutlookItem(type, null) as TOutlook;
                }
                equivalent.EntryID = changedCrmItem.id;
                DateTime changedCrmModificationTime = Utils.DateHelper.FromMySqlDateString(changedCrmItem.date_modified);
                DateTime outlookModificationTimeUTC;
                // An unset Outlook time, as on a new item, stays MinValue, so any CRM time after
                // that wins.
                if (equivalent.LastModificationTime>DateTime.MinValue)
                {
                    outlookModificationTimeUTC = equivalent.LastModificationTime.LocalToUTCTime(_crmUserSession.UserTimeZoneOffset);
                }
                else
                {
                    outlookModificationTimeUTC = DateTime.MinValue;
                }
                if (leftIsGreaterThanRight(changedCrmModificationTime, outlookModificationTimeUTC))
                {
                    equivalent.LastModificationTime = changedCrmModificationTime.UTCToLocalTime(_crmUserSession.UserTimeZoneOffset);
                    EntityTokensConverter.ConvertFromCrmToOutlookToken(equivalent, changedCrmItem, strategy, _crmUserSession);
                    result.Add(equivalent);
                }
            }
            return result;
        }

        /// <summary>
        /// Only filters for TCrm with at least one value apply. Within a filter, an item is kept if
        /// its property string equals any of the values. Successive filters narrow the previous
        /// result. For example, status in {A, B} and then owner in {X} keeps items with status A or
        /// B and owner X. A null property compares as "".
        /// </summary>
        private static List<TCrm> filter(List<TCrm> changedCrmItems, List<SyncFilterParameter> filters)
        {
            var typeOfItems = typeof(TCrm);
            var typeFilters = filters.Where(x => x.Type == typeOfItems);
            var comHelper = new COMHelper();
            foreach (var syncFilterParameter in typeFilters)
            {
                if (syncFilterParameter.Values.Count > 0)
                {
                    var result = new List<TCrm>();
                    foreach (var value in syncFilterParameter.Values)
                    {
                        foreach (var changedCrmItem in changedCrmItems)
                        {
                            var propertyValue = (comHelper.GetProperty(changedCrmItem, syncFilterParameter.Parameter) ?? "").ToString();
                            if (propertyValue == value)
                            {
                                result.Add(changedCrmItem);
                            }
                        }
                    }
                    // Distinct keeps each item once even if several values matched it.
                    changedCrmItems = result.Distinct().ToList();
                }
            }
            return changedCrmItems;
        }

        /// <summary>
        /// Matching ids decide at once. Otherwise every token whose CRM and Outlook properties both
        /// exist must agree, and tokens naming a missing property are skipped. With no rules, or no
        /// resolvable tokens, any pair counts as copies.
        /// </summary>
        public static bool isCopies(TOutlook outlookItem, TCrm crmItem, SynchronizationStrategy strategy)
        {
            var typeOfOutlookItems = typeof(TOutlook);
            var typeOfCrmItems = typeof(TCrm);

            if (crmItem.id == outlookItem.EntryID)
            {
                return true;
            }
            else
            {
                for (var x = 0; x < strategy.ComparationRules.Count; x++)
                {
                    IComparationRule comparationRule = strategy.ComparationRules[x];
                    for (var y = 0; y < comparationRule.RelationsTokens.Count; y++)
                    {
                        var firstEntityProperty = typeOfCrmItems.GetProperty(comparationRule.RelationsTokens[y].CrmKey);
                        var secondEntityProperty = typeOfOutlookItems.GetProperty(comparationRule.RelationsTokens[y].OutlookKey);
                        if (firstEntityProperty != null && secondEntityProperty != null)
                        {
                            // A null value compares as an empty one.
                            var firstEntityValue = (firstEntityProperty.GetValue(crmItem) ?? "").ToString();
                            // The CRM value goes through the contract for the Outlook property
                            // name and module before normalizing, so both sides are compared in
                            // Outlook form.
                            var firstEntityValueWithoutSpecials = RemoveSpecialCharacters(CrmToOutlookConfig.GetContract(secondEntityProperty.Name,strategy.Module)(firstEntityValue).ToString());
                            var secondEntityValue = (secondEntityProperty.GetValue(outlookItem) ?? "").ToString();
                            var secondEntityValueWithoutSpecials = RemoveSpecialCharacters(secondEntityValue);
                            if (firstEntityValueWithoutSpecials != secondEntityValueWithoutSpecials)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps only ASCII digits, letters, '.' and '_'. For example, "+1 (20) 30-40" becomes
        /// "1203040", and non-ASCII letters are dropped.
        /// </summary>
        private static string RemoveSpecialCharacters(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
