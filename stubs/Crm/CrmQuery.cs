using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace CrmStandIn
{
    /// <summary>
    /// Text helpers for the where clauses and sort orders the add-in sends. Everything here works
    /// only on the parts of the text that stand outside quoted string literals ('' is a quote
    /// inside a literal).
    /// </summary>
    public static class CrmQuery
    {
        static readonly Regex TablePrefix = new Regex(@"(?<![A-Za-z0-9_])[A-Za-z_][A-Za-z0-9_]*\s*\.\s*(?=[A-Za-z_\[])");
        static readonly Regex Identifier = new Regex(@"(?<![A-Za-z0-9_.])([A-Za-z_][A-Za-z0-9_]*)(?![A-Za-z0-9_])(\s*\()?");
        static readonly Regex Bracketed = new Regex(@"\[([^\]]+)\]");

        static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AND", "OR", "NOT", "LIKE", "IN", "IS", "NULL", "TRUE", "FALSE", "ASC", "DESC"
        };

        /// <summary>
        /// Drops every "identifier." table prefix that stands outside string literals.
        /// </summary>
        public static string DropPrefixes(string text)
        {
            var result = new StringBuilder();
            foreach (var part in Split(text ?? ""))
            {
                result.Append(part.Item2 ? part.Item1 : TablePrefix.Replace(part.Item1, ""));
            }
            return result.ToString();
        }

        /// <summary>The column names a (prefix-free) where clause or sort order mentions.</summary>
        public static List<string> ColumnNames(string text)
        {
            var names = new List<string>();
            foreach (var part in Split(text ?? ""))
            {
                if (part.Item2)
                {
                    continue;
                }
                foreach (Match m in Identifier.Matches(part.Item1))
                {
                    string name = m.Groups[1].Value;
                    bool isFunction = m.Groups[2].Success;
                    if (!isFunction && !Keywords.Contains(name) && !names.Contains(name))
                    {
                        names.Add(name);
                    }
                }
                foreach (Match m in Bracketed.Matches(part.Item1))
                {
                    if (!names.Contains(m.Groups[1].Value))
                    {
                        names.Add(m.Groups[1].Value);
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// Splits the text into pieces, each flagged true when it is a quoted string literal
        /// (quotes included) and false otherwise.
        /// </summary>
        static List<Tuple<string, bool>> Split(string text)
        {
            var parts = new List<Tuple<string, bool>>();
            int start = 0;
            int i = 0;
            while (i < text.Length)
            {
                if (text[i] != '\'')
                {
                    i++;
                    continue;
                }
                if (i > start)
                {
                    parts.Add(Tuple.Create(text.Substring(start, i - start), false));
                }
                int end = i + 1;
                while (end < text.Length)
                {
                    if (text[end] == '\'' && end + 1 < text.Length && text[end + 1] == '\'')
                    {
                        end += 2;
                    }
                    else if (text[end] == '\'')
                    {
                        break;
                    }
                    else
                    {
                        end++;
                    }
                }
                end = Math.Min(end + 1, text.Length);
                parts.Add(Tuple.Create(text.Substring(i, end - i), true));
                start = end;
                i = end;
            }
            if (start < text.Length)
            {
                parts.Add(Tuple.Create(text.Substring(start), false));
            }
            return parts;
        }
    }
}
