/*
 * Copies field values between an Outlook item and a CRM item in either direction by reflection,
 * driven by the strategy's PropertiesMapping token list. For each token it reads the source
 * property named by one key, runs the value through a converter that ConvertationModule picks by
 * target key and the strategy's Module, and writes the result into the target property. Timestamps
 * are handled after the loop: the CRM session's time-zone offset shifts them between local time
 * and UTC, and they are stored on the CRM side as MySQL date strings.
 */
using System;
using SuiteCRMClient;
using Utils;
using SyriBex.Entities.CRM.Interfaces;
using SyriBex.Entities.OUTLOOK.Interfaces;
using SyriBex.Strategies;

namespace VelteNor.Helpers
{
    public static class EntityTokensConverter
    {
        public static void ConvertFromOutlookToCrmToken<TOutlook, TCrm >(TOutlook outlookItem, TCrm crmCopy, SynchronizationStrategy strategy, CRMProxy crmProxy)
            where TOutlook : IOutlookItem
            where TCrm : ICrmItem
        {
            var outlookType = outlookItem.GetType();
            var crmType = crmCopy.GetType();
            var tokens = strategy.PropertiesMapping;
            foreach (var token in tokens)
            {
                // When a key matches no public property, GetProperty returns null, so the GetValue
                // or SetValue call on it throws.
                var crmProp = crmType.GetProperty(token.CrmKey);
                var outlookProp = outlookType.GetProperty(token.OutlookKey);
                var val = outlookProp.GetValue(outlookItem);
                // The converter is looked up by the CRM key, the property being written, so each
                // target field can get its own transform.
                val = ConvertationModule.OutlookToCrmConfig.GetContract(token.CrmKey, strategy.Module)(val);
                try
                {
                    crmProp.SetValue(crmCopy, val);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            // These are set after the loop, so they overwrite any value the mapping wrote to
            // date_entered or date_modified.
            crmCopy.date_entered  = DateHelper.ToMySqlDateString(DateHelper.LocalToUTCTime(outlookItem.CreationTime,
                crmProxy.CrmUserSession.UserTimeZoneOffset));
            crmCopy.date_modified = DateHelper.ToMySqlDateString(DateHelper.LocalToUTCTime(outlookItem.LastModificationTime,
                crmProxy.CrmUserSession.UserTimeZoneOffset));
        }

        public static void ConvertFromCrmToOutlookToken<TOutlook, TCrm>(TOutlook outlookCopy, TCrm crmItem,
            SynchronizationStrategy strategy, CRMProxy crmProxy)
            where TOutlook : IOutlookItem
            where TCrm : ICrmItem
        {
            var outlookType = outlookCopy.GetType();
            var crmType = crmItem.GetType();
            var crmKey = string.Empty;
            var outlookKey = string.Empty;

            var tokens = strategy.PropertiesMapping;
            foreach (var token in tokens)
            {
                try
                {
                    crmKey = token.CrmKey;
                    outlookKey = token.OutlookKey;
                    var crmProp = crmType.GetProperty(token.CrmKey);
                    var outlookProp = outlookType.GetProperty(token.OutlookKey);
                    var val = crmProp.GetValue(crmItem);
                    val = ConvertationModule.CrmToOutlookConfig.GetContract
                        (token.OutlookKey, strategy.Module)(val);
                    outlookProp.SetValue(outlookCopy, val);
                }
                catch (Exception)
                {
                    
                    var message = $"{crmKey} : {outlookKey}";
                    throw;
                }
            }
            // Only the modification time is copied back; the Outlook item's creation time is left
            // unchanged.
            outlookCopy.LastModificationTime = DateHelper.UTCToLocalTime(
                DateHelper.FromMySqlDateString(crmItem.date_modified),
                crmProxy.CrmUserSession.UserTimeZoneOffset);
        }
    }
}
