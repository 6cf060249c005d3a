using System;
using System.Globalization;

namespace Utils
{
    /// <summary>
    /// Date conversions between the CRM's MySQL strings, the user's time zone offset and the
    /// mail client's filter syntax.
    /// </summary>
    public static class DateHelper
    {
        public const string MySqlDateFormat = "yyyy-MM-dd HH:mm:ss";

        private static readonly string[] MySqlDateFormats = { MySqlDateFormat, "yyyy-MM-dd HH:mm", "yyyy-MM-dd" };

        /// <summary>
        /// An empty or missing value gives DateTime.MinValue; text in no known format throws.
        /// </summary>
        public static DateTime FromMySqlDateString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return DateTime.MinValue;
            }
            return DateTime.ParseExact(value.Trim(), MySqlDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public static string ToMySqlDateString(this DateTime value)
        {
            return value.ToString(MySqlDateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The no-date value (DateTime.MinValue, what an empty CRM date reads as) is left as it is.
        /// </summary>
        public static DateTime LocalToUTCTime(this DateTime localTime, TimeSpan userTimeZoneOffset)
        {
            return localTime == DateTime.MinValue ? localTime : localTime - userTimeZoneOffset;
        }

        /// <summary>
        /// The no-date value is left as it is, as in LocalToUTCTime.
        /// </summary>
        public static DateTime UTCToLocalTime(this DateTime utcTime, TimeSpan userTimeZoneOffset)
        {
            return utcTime == DateTime.MinValue ? utcTime : utcTime + userTimeZoneOffset;
        }

        /// <summary>
        /// The date as an Items.Restrict filter value, e.g. 03/01/2024 00:00.
        /// </summary>
        public static string ToDaslDateString(DateTime value)
        {
            return value.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture);
        }
    }
}
