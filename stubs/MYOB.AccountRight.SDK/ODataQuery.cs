// Stand-in for the AccountRight server's OData query handling: only the forms the callers send
// ($filter with eq/ne/lt/le/gt/ge, "and", Path/any(x: ...), $top, $skip). Anything else is refused.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using MYOB.AccountRight.SDK.Contracts.Version2;

namespace MYOB.AccountRight.SDK.Services
{
    internal static class ODataQuery
    {
        private static readonly Regex AnyForm = new Regex(@"^(?<path>[\w/]+)/any\((?<var>\w+)\s*:\s*(?<body>.*)\)$");
        private static readonly Regex CompareForm = new Regex(@"^(?<path>[\w/]+)\s+(?<op>eq|ne|lt|le|gt|ge)\s+(?<value>.+)$");

        internal static PagedCollection<T> Apply<T>(IEnumerable<T> items, string query)
        {
            Func<object, bool> filter = o => true;
            int skip = 0;
            int? top = null;
            foreach (string option in Split(query ?? string.Empty, "&"))
            {
                int eq = option.IndexOf('=');
                string name = (eq < 0 ? option : option.Substring(0, eq)).Trim();
                string value = eq < 0 ? string.Empty : option.Substring(eq + 1).Trim();
                if (name.Length == 0) continue;
                else if (name == "$filter") filter = Conjunction(value, null);
                else if (name == "$top") top = int.Parse(value, CultureInfo.InvariantCulture);
                else if (name == "$skip") skip = int.Parse(value, CultureInfo.InvariantCulture);
                else throw new NotSupportedException("Query option not supported by the stand-in: " + option);
            }
            var matched = (items ?? Enumerable.Empty<T>()).Where(i => filter(i)).ToList();
            var page = matched.Skip(skip);
            if (top != null) page = page.Take(top.Value);
            return new PagedCollection<T> { Items = page.ToArray(), Count = matched.Count };
        }

        private static Func<object, bool> Conjunction(string filter, string lambdaVar)
        {
            var terms = Split(filter, " and ").Select(t => Term(t.Trim(), lambdaVar)).ToList();
            return o => terms.All(t => t(o));
        }

        private static Func<object, bool> Term(string term, string lambdaVar)
        {
            Match m = AnyForm.Match(term);
            if (m.Success)
            {
                string collection = Strip(m.Groups["path"].Value, lambdaVar);
                var body = Conjunction(m.Groups["body"].Value, m.Groups["var"].Value);
                return o => ((Value(o, collection) as IEnumerable) ?? new object[0]).Cast<object>().Any(body);
            }
            m = CompareForm.Match(term);
            if (!m.Success) throw new NotSupportedException("Filter term not supported by the stand-in: " + term);
            string path = Strip(m.Groups["path"].Value, lambdaVar);
            string op = m.Groups["op"].Value;
            object literal = Literal(m.Groups["value"].Value.Trim());
            return o => Test(Value(o, path), op, literal);
        }

        private static string Strip(string path, string lambdaVar)
        {
            if (lambdaVar == null) return path;
            if (path.StartsWith(lambdaVar + "/", StringComparison.Ordinal)) return path.Substring(lambdaVar.Length + 1);
            throw new NotSupportedException("Path " + path + " does not start with the lambda variable " + lambdaVar);
        }

        private static object Value(object o, string path)
        {
            foreach (string name in path.Split('/'))
            {
                if (o == null) return null;
                var property = o.GetType().GetProperty(name) ?? throw new NotSupportedException("Unknown property in filter: " + name);
                o = property.GetValue(o);
            }
            return o;
        }

        private static object Literal(string text)
        {
            if (text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'') return text.Substring(1, text.Length - 2).Replace("''", "'");
            if (text.StartsWith("datetime'", StringComparison.Ordinal) && text.EndsWith("'", StringComparison.Ordinal))
                return DateTime.Parse(text.Substring(9, text.Length - 10), CultureInfo.InvariantCulture);
            if (text == "true" || text == "false") return text == "true";
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number)) return number;
            throw new NotSupportedException("Literal not supported by the stand-in: " + text);
        }

        private static bool Test(object value, string op, object literal)
        {
            if (literal is decimal && value != null) value = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            int c = value is string s && literal is string l ? string.CompareOrdinal(s, l) : Comparer.Default.Compare(value, literal);
            switch (op)
            {
                case "eq": return c == 0;
                case "ne": return c != 0;
                case "lt": return c < 0;
                case "le": return c <= 0;
                case "gt": return c > 0;
                default: return c >= 0;
            }
        }

        // Splits at each separator that stands outside quotes and brackets.
        private static IEnumerable<string> Split(string text, string separator)
        {
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (ch == '\'') quoted = !quoted;
                else if (!quoted && ch == '(') depth++;
                else if (!quoted && ch == ')') depth--;
                else if (!quoted && depth == 0 && string.CompareOrdinal(text, i, separator, 0, separator.Length) == 0)
                {
                    yield return text.Substring(start, i - start);
                    start = i + separator.Length;
                    i = start - 1;
                }
            }
            yield return text.Substring(start);
        }
    }
}
