using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Utils
{
    public static class EmailAddressesHelper
    {
        private static readonly Regex AddressPattern = new Regex(@"[^\s<>,;""']+@[^\s<>,;""']+");

        /// <summary>
        /// Every address found in a list such as "a@x.com, Bob &lt;b@y.com&gt;;; ", each once
        /// (case-insensitive), in order of appearance.
        /// </summary>
        public static string[] SeparateEmails(string addresses)
        {
            return AddressPattern.Matches(addresses ?? string.Empty).Cast<Match>()
                .Select(x => x.Value)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }
    }
}
