/*
 * Holds five conversion configs, one for each direction a field can take: Outlook to CRM, CRM to
 * Outlook, COM to Outlook, Outlook to COM, and before CMS sending. Each config gets per-field
 * contracts, keyed by field name, that transform a single value. The static constructor registers
 * all of them once, before any member is first used. Lookup tables translate status and priority
 * between CRM text, Outlook text and integer codes. Dates move between DateTime and MySQL date
 * strings through DateHelper, and phone fields are reformatted by castPhone before sending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Utils;
using SolmeDor.Configs;
using SyriBex;
using SyriBex.Attributes;
using SyriBex.Entities.CRM.Interfaces;
using SyriBex.Entities.OUTLOOK.Interfaces;
using SyriBex.RESTObjects;

namespace SuiteCRMClient
{
    public static class ConvertationModule
    {
        static ConvertationModule()
        {
            OutlookToCrmConfig = new DefaultConvertationConfig();
            CrmToOutlookConfig = new DefaultConvertationConfig();
            ComToOutlookConfig = new DefaultConvertationConfig();
            OutlookToComConfig = new DefaultConvertationConfig();
            BeforeCmsSendingConfig = new DefaultConvertationConfig();

            // Maps priority names to codes 0 to 2. The keys "0" and "" also map to 0, so a null
            // value, turned into "0" by its contract, becomes Low.
            Dictionary<string, int> priorityToInt = new Dictionary<string, int>
            {
                {"High", 2},
                {"Low", 0},
                {"Medium", 1},
                {"0", 0},
                {"", 0},
            };

            // Covers only 0, 1 and 2; any other integer makes the lookup throw
            // KeyNotFoundException.
            Dictionary<int, string> intToPriority = new Dictionary<int, string>
            {
                {2, "High"},
                {0, "Low"},
                {1, "Medium"},
            };

            // "0" is the key a null status becomes in the Outlook-to-COM contract, so null maps to
            // 0, Not Started.
            Dictionary<string, int> statusesToInt = new Dictionary<string, int>
            {
                {"Completed", 2},
                {"Deferred", 4},
                {"In Progress", 1},
                {"Not Started", 0},
                {"Waiting", 3},
                {"0", 0},
            };

            Dictionary<int, string> intToStatuses = new Dictionary<int, string>
            {
                {2, "Completed"},
                {4, "Deferred"},
                {1, "In Progress"},
                {0, "Not Started"},
                {3, "Waiting"},
            };

            // Only "Pending Input" changes name here, becoming Outlook's "Waiting"; the other
            // names pass through. An empty status gives "Not Started", and any unknown string
            // throws KeyNotFoundException.
            Dictionary<string, string> statusesCrmToOutlook = new Dictionary<string, string>
            {
                { "Completed", "Completed"},
                { "Deferred", "Deferred"},
                { "In Progress", "In Progress"},
                { "Not Started", "Not Started"},
                { "Pending Input", "Waiting"},
                { "", "Not Started" }
            };

            // Mirrors the previous table, so "Waiting" goes back to "Pending Input" and the other
            // names are unchanged.
            Dictionary<string, string> statusesOutlookToCrm = new Dictionary<string, string>
            {
                { "Completed", "Completed" },
                { "Deferred", "Deferred" },
                { "In Progress", "In Progress" },
                { "Not Started", "Not Started" },
                { "Waiting", "Pending Input" },
                { "", "Not Started" }
            };

            OutlookToComConfig.AddContract("Status", "", o => statusesToInt[(o ?? "0").ToString()]);
            // A null or empty CRM status falls back to Not Started.
            CrmToOutlookConfig.AddContract("Status", "", o => statusesCrmToOutlook[(o ?? "").ToString()]);
            // Reads CRM priority text into an integer, for example "Medium" gives 1, and null
            // gives 0 through the "0" key.
            CrmToOutlookConfig.AddContract("Importance", "", o => priorityToInt[(o ?? "0").ToString()]);
            // A null value is replaced by 0 before conversion, so it yields "Not Started".
            ComToOutlookConfig.AddContract("Status", "", o => intToStatuses[Convert.ToInt32(o ?? 0)]);
            OutlookToCrmConfig.AddContract("status", "", o => statusesOutlookToCrm[(o ?? "").ToString()]);
            // For example, 2 is sent to CRM as "High".
            OutlookToCrmConfig.AddContract("priority", "", o => intToPriority[Convert.ToInt32(o ?? 0)]);
            OutlookToCrmConfig.AddContract("description", "", o =>
            {
                return (o ?? "").ToString();
            });
            OutlookToCrmConfig.AddContract("duration_minutes", "", o =>
            {
                return (o ?? "").ToString();
            });

            // Drops everything up to and including the first newline: "a\nb" gives IndexOf 1,
            // start index 2, and result "b". With no newline, IndexOf returns -1, the start index
            // becomes 0, and the whole body is kept.
            ComToOutlookConfig.AddContract("Body", "Notes", o =>
            {
                string body = (o ?? "").ToString();
                int substringStartIndex = body.IndexOf("\n") + "\n".Length;
                return body.Substring(substringStartIndex);
            });


            // All six phone fields are normalised through castPhone before the record is sent.
            BeforeCmsSendingConfig.AddContract("phone_office", "", o =>
            {
                return castPhone(o);
            });

            BeforeCmsSendingConfig.AddContract("phone_fax", "", o =>
            {
                return castPhone(o);
            });
            BeforeCmsSendingConfig.AddContract("phone_mobile_c", "", o =>
            {
                return castPhone(o);
            });
            BeforeCmsSendingConfig.AddContract("phone_home", "", o =>
            {
                return castPhone(o);
            });
            BeforeCmsSendingConfig.AddContract("phone_mobile", "", o =>
            {
                return castPhone(o);
            });
            BeforeCmsSendingConfig.AddContract("phone_work", "", o =>
            {
                return castPhone(o);
            });

            // The value is not null-guarded here, and parsing is left to DateHelper; the other CRM
            // date fields below convert the same way.
            CrmToOutlookConfig.AddContract("LastModificationTime", "", o =>
            {
                return DateHelper.FromMySqlDateString(o.ToString());
            });

            CrmToOutlookConfig.AddContract("Sent", "", o =>
            {
                return DateHelper.FromMySqlDateString(o.ToString());
            });

            CrmToOutlookConfig.AddContract("Start", "", o =>
            {
                return DateHelper.FromMySqlDateString(o.ToString());
            });

            CrmToOutlookConfig.AddContract("End", "", o =>
            {
                return DateHelper.FromMySqlDateString(o.ToString());
            });

            CrmToOutlookConfig.AddContract("StartDate", "", o =>
            {
                return DateHelper.FromMySqlDateString(o.ToString());
            });

            CrmToOutlookConfig.AddContract("EndDate", "", o =>
            {
                return DateHelper.FromMySqlDateString(o.ToString());
            });

            // A null or non-numeric duration becomes 0, because TryParse leaves its output at 0
            // when it fails.
            CrmToOutlookConfig.AddContract("Duration", "", o =>
            {
                int result = 0; int.TryParse((o ?? "").ToString(), out result);
                return result;
            });

            // The value is normalised to integer text, so "abc" or null is sent as "0".
            OutlookToCrmConfig.AddContract("duration", "", o =>
            {
                int durationInt = 0; int.TryParse((o ?? "").ToString(), out durationInt);
                return durationInt.ToString();
            });

            // Null is sent as "0"; any other value is sent as its text unchanged.
            OutlookToCrmConfig.AddContract("duration_seconds", "", o => (o ?? "0").ToString());
            
            CrmToOutlookConfig.AddContract("DueDate", "", o =>
            {
                return DateHelper.FromMySqlDateString(o.ToString());
            });

            // The value is cast straight to DateTime, so anything else throws
            // InvalidCastException. A year of 4501 is sent as the text "none" in place of a date.
            OutlookToCrmConfig.AddContract("date_modified", "", o =>
            {
                DateTime dateValue = (DateTime)o;
                if (dateValue.Year == 4501) return "none";
                return DateHelper.ToMySqlDateString(dateValue);
            });

            OutlookToCrmConfig.AddContract("date_start", "", o =>
            {
                DateTime dateValue = (DateTime)o;
                if (dateValue.Year == 4501) return "none";
                // Whole seconds are removed before formatting, so 10:15:42 becomes 10:15:00; any
                // fraction of a second is not subtracted.
                DateTime val = dateValue.Subtract(TimeSpan.FromSeconds(dateValue.Second));
                return DateHelper.ToMySqlDateString(val);
            });

            OutlookToCrmConfig.AddContract("date_end", "", o =>
            {
                DateTime dateValue = (DateTime)o;
                if (dateValue.Year == 4501) return "none";
                DateTime val = dateValue.Subtract(TimeSpan.FromSeconds(dateValue.Second));
                return DateHelper.ToMySqlDateString(val);
            });
            
            // Unlike date_start and date_end, the due date keeps its seconds.
            OutlookToCrmConfig.AddContract("date_due", "", o =>
            {
                DateTime dateValue = (DateTime)o;
                if (dateValue.Year == 4501) return "none";
                return DateHelper.ToMySqlDateString(dateValue);
            });

            OutlookToCrmConfig.AddContract("date_sent", "", o =>
            {
                DateTime dateValue = (DateTime)o;
                if(dateValue.Year == 4501)return "none";
                return DateHelper.ToMySqlDateString(dateValue);
            });
        }

        /// <summary>
        /// Applies the mask "(999) 000-0000" and deletes the '_' placeholders of unfilled slots.
        /// Null or empty input gives "" and never reaches the mask; input the mask rejects is
        /// sent as it was typed.
        /// </summary>
        private static string castPhone(object o)
        {
            var strValue = (o ?? "").ToString();
            if (!string.IsNullOrEmpty(strValue))
            {
                // In this mask, 9 is an optional digit and 0 a required digit, and the brackets,
                // space and dash are literals. Set returns false when the input cannot be placed
                // into the mask.
                MaskedTextProvider mask = new MaskedTextProvider("(999) 000-0000");
                if (!mask.Set((o ?? "").ToString()))
                    return strValue;
                return mask.ToDisplayString().Replace("_", "");
                
            }
            return "";
        }

        /// <summary>
        /// These are public, mutable static fields. The contracts registered above belong to these
        /// instances, so assigning a new config to a field discards that field's contracts.
        /// </summary>
        public static ConvertationConfig OutlookToCrmConfig;
        public static ConvertationConfig CrmToOutlookConfig;
        public static ConvertationConfig ComToOutlookConfig;
        public static ConvertationConfig OutlookToComConfig;
        public static ConvertationConfig BeforeCmsSendingConfig;
    }
}
