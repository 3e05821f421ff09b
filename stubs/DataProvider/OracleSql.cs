// Stand-in for the outside data-access library DataProvider: the Oracle server it talked to is replaced by
// MariaDB in Oracle mode, which reads some of Oracle's SQL otherwise. Before a statement is sent this turns "(+)"
// outer joins into LEFT JOINs and "dual X" into a one-row derived table X, quotes the column name KEY (reserved in
// MariaDB), spaces "--" comments and "1and", sends a one-argument TO_CHAR of any value as CONCAT and a one-argument TO_DATE of
// a date as its day number (so that the difference of two is in days, as Oracle's date difference), writes
// NULLS FIRST/LAST out, rewrites date arithmetic, listagg, wm_concat, bit(), DELETE without FROM and the CONNECT BY
// split of a comma list, and turns ":NAME" binds into the "@NAME" parameters of MySqlConnector.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DataProvider
{
    internal static class OracleSql
    {
        private const string Marker = "\u0001\u0001\u0001";

        /// <summary>Replaces ":NAME" binds outside quotes by "@NAME"; returns the names found.</summary>
        public static string Binds(string sql, ICollection<string> names)
        {
            var sb = new StringBuilder(sql.Length);
            string mask = Mask(sql, false);
            for (int i = 0; i < sql.Length; i++)
            {
                if (mask[i] == ':' && i + 1 < sql.Length && (char.IsLetter(sql[i + 1]) || sql[i + 1] == '_')
                    && (i == 0 || (sql[i - 1] != ':' && !char.IsLetterOrDigit(sql[i - 1]))))
                {
                    int j = i + 1;
                    while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_')) j++;
                    string name = sql.Substring(i + 1, j - i - 1);
                    names.Add(name);
                    sb.Append('@').Append(name);
                    i = j - 1;
                }
                else
                {
                    sb.Append(sql[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Quotes the bare column name KEY, which Oracle allows and MariaDB reserves, puts the space after "--" that
        /// MariaDB needs to see a comment, and the space between a number and AND/OR ("=1and"), which MariaDB reads as a name.
        /// </summary>
        public static string Words(string sql)
        {
            string mask = Mask(sql, false);
            var sb = new StringBuilder(sql);
            foreach (Match m in Regex.Matches(mask, @"(?<![\w.@:""])key(?![\w""])|--(?=\S)|(?<![\w.@:])\d+(?=(and|or)\b)", RegexOptions.IgnoreCase).Cast<Match>().Reverse())
            {
                sb.Remove(m.Index, m.Length).Insert(m.Index, m.Value == "--" ? "-- " : char.IsDigit(m.Value[0]) ? m.Value + " " : "\"KEY\"");
            }
            return sb.ToString();
        }

        /// <summary>Oracle's one-row table dual under an alias ("FROM dual I"), which MariaDB refuses, as a derived table.</summary>
        public static string Dual(string sql)
        {
            return Regex.Replace(sql, @"\bFROM\s+dual\s+(?!(WHERE|GROUP|ORDER|UNION|CONNECT|START|FOR|MINUS)\b)(\w+)", "FROM (SELECT 'X' DUMMY) $2", RegexOptions.IgnoreCase);
        }

        /// <summary>Oracle's table(f(...)) over a collection function of the schema, which MariaDB lacks: the schema's
        /// function returns its rows as a JSON array, read with JSON_TABLE into the columns of its row type.</summary>
        public static string Tables(string sql)
        {
            return Regex.Replace(sql, @"\btable\s*\(\s*(tbl_gethyjfcxd\s*\([^()]*\))\s*\)", "JSON_TABLE($1, '$$[*]' COLUMNS (JLBH DECIMAL(10) PATH '$$')) T_", RegexOptions.IgnoreCase);
        }

        /// <summary>"x [ASC|DESC] NULLS FIRST|LAST", which MariaDB lacks: its nulls sort first ascending and last descending.</summary>
        public static string Nulls(string sql)
        {
            string mask = Mask(sql, false);
            var sb = new StringBuilder(sql);
            foreach (Match m in Regex.Matches(mask, @"([\w.]+)(\s+(ASC|DESC))?\s+NULLS\s+(FIRST|LAST)\b", RegexOptions.IgnoreCase).Cast<Match>().Reverse())
            {
                bool desc = m.Groups[3].Value.Equals("DESC", StringComparison.OrdinalIgnoreCase);
                bool last = m.Groups[4].Value.Equals("LAST", StringComparison.OrdinalIgnoreCase);
                string x = sql.Substring(m.Groups[1].Index, m.Groups[1].Length);
                sb.Remove(m.Index, m.Length).Insert(m.Index, (desc == last ? "" : x + (last ? " IS NULL, " : " IS NOT NULL, ")) + x + (desc ? " DESC" : ""));
            }
            return sb.ToString();
        }

        /// <summary>Turns the Oracle "(+)" outer joins of a statement into LEFT JOINs.</summary>
        public static string OuterJoins(string sql)
        {
            if (sql.IndexOf("(+)", StringComparison.Ordinal) < 0) return sql;
            string marked = MarkOuter(sql);
            return Block(marked).Replace(Marker, "(+)");
        }

        /// <summary>
        /// Oracle's one-argument TO_CHAR also takes numbers and text, MariaDB's only dates: sent as CONCAT(x). A one-argument
        /// TO_DATE of a date is sent as TO_DAYS(x), whose differences are days as in Oracle.
        /// </summary>
        public static string ToChar(string sql)
        {
            string mask = Mask(sql, false);
            foreach (Match m in Regex.Matches(mask, @"\bto_(char|date)\s*\(", RegexOptions.IgnoreCase).Cast<Match>().Reverse())
            {
                int open = m.Index + m.Length - 1, close = Close(mask, open);
                if (Split(mask.Substring(open + 1, close - open - 1), ",", false).Count == 1)
                    sql = sql.Substring(0, m.Index) + (m.Value.StartsWith("to_d", StringComparison.OrdinalIgnoreCase) ? "TO_DAYS" : "CONCAT") + sql.Substring(open);
            }
            return sql;
        }

        /// <summary>
        /// Oracle forms MariaDB reads otherwise: listagg(x, sep) WITHIN GROUP (ORDER BY y) is sent as group_concat(x ORDER BY y
        /// SEPARATOR sep), wmsys.wm_concat as the schema's wm_concat, the function bit(..) (read as the type BIT) quoted, a
        /// DELETE without FROM with it, and the split of a comma list into rows ("select trim(regexp_substr(X, '[^,]+', 1,
        /// level)) from dual connect by regexp_substr(.., level) is not null", the same list twice) as a JSON_TABLE of X.
        /// </summary>
        public static string Functions(string sql)
        {
            string mask = Mask(sql, false);
            var edits = new List<Tuple<int, int, string>>();
            foreach (Match m in Regex.Matches(mask, @"\blistagg\s*\(", RegexOptions.IgnoreCase))
            {
                int open = m.Index + m.Length - 1, close = Close(mask, open);
                var within = new Regex(@"\G\s*within\s+group\s*\(\s*order\s+by\b", RegexOptions.IgnoreCase).Match(mask, close + 1);
                if (!within.Success) continue;
                int end = Close(mask, mask.IndexOf('(', within.Index));
                var args = Split(sql.Substring(open + 1, close - open - 1), ",", false);
                edits.Add(Tuple.Create(m.Index, end + 1, "group_concat(" + args[0] + " ORDER BY "
                    + sql.Substring(within.Index + within.Length, end - within.Index - within.Length) + " SEPARATOR " + (args.Count > 1 ? args[1] : "''") + ")"));
            }
            foreach (Match m in Regex.Matches(mask, @"\bwmsys\s*\.\s*(?=wm_concat\b)|(?<![\w.$#""])bit(?=\s*\()|^\s*delete\s+(?!from\b)", RegexOptions.IgnoreCase))
                edits.Add(Tuple.Create(m.Index, m.Index + m.Length, m.Value.StartsWith("w", StringComparison.OrdinalIgnoreCase) ? ""
                    : m.Value.Equals("bit", StringComparison.OrdinalIgnoreCase) ? "\"bit\"" : m.Value + "FROM "));
            foreach (Match m in Regex.Matches(mask, @"\bselect\s+trim\s*\(\s*regexp_substr\s*\(\s*([^,()]+?)\s*,\s*('[^']*')\s*,\s*1\s*,\s*level\s*\)\s*\)\s+from\s+dual\s+"
                + @"connect\s+by\s+regexp_substr\s*\([^,()]+,\s*'[^']*'\s*,\s*1\s*,\s*level\s*\)\s+is\s+not\s+null", RegexOptions.IgnoreCase))
            {
                if (sql.Substring(m.Groups[2].Index, m.Groups[2].Length) != "'[^,]+'") continue;
                edits.Add(Tuple.Create(m.Index, m.Index + m.Length, "select trim(S.V) from JSON_TABLE(CONCAT('[', REPLACE(JSON_QUOTE("
                    + sql.Substring(m.Groups[1].Index, m.Groups[1].Length) + "), ',', '\",\"'), ']'), '$[*]' COLUMNS (V VARCHAR(4000) PATH '$')) S where LENGTH(S.V) > 0"));
            }
            foreach (var e in edits.OrderByDescending(e => e.Item1))
                sql = sql.Substring(0, e.Item1) + e.Item3 + sql.Substring(e.Item2);
            return sql;
        }

        /// <summary>
        /// Oracle's date arithmetic, which MariaDB computes on the number form of a date: "date + n" and "date - n" (n days,
        /// fractions too) are sent as "date + INTERVAL ROUND(n*86400) SECOND", "date - date" as the days between them. A date
        /// is sysdate, a date column of the schema, to_date/trunc/add_months of something, nvl/max/... or a subquery of a
        /// date, or such a sum; n is computed in floating point, as Oracle's NUMBER keeps the fraction of 1/24.
        /// </summary>
        public static string Dates(string sql, ICollection<string> dateColumns)
        {
            string mask = Mask(sql, false);
            for (int i = 0; i < sql.Length; i++)
            {
                if ((mask[i] != '+' && mask[i] != '-') || (i > 0 && mask[i - 1] == '-') || (i + 1 < mask.Length && mask[i + 1] == '-')) continue;
                int start = Before(mask, i), end = After(mask, i + 1);
                if (start < 0 || end < 0) continue;
                string left = sql.Substring(start, i - start).Trim(), right = sql.Substring(i + 1, end - i - 1).Trim();
                if (Regex.IsMatch(right, @"^INTERVAL\b", RegexOptions.IgnoreCase) || !IsDate(left, dateColumns)) continue;
                string to = mask[i] == '-' && IsDate(right, dateColumns)
                    ? "(TIMESTAMPDIFF(SECOND, " + right + ", " + left + ")/86400e0)"
                    : "(" + left + " " + mask[i] + " INTERVAL ROUND(1e0*" + right + "*86400) SECOND)";
                sql = sql.Substring(0, start) + to + sql.Substring(end);
                mask = Mask(sql, false);
                i = start - 1;
            }
            return sql;
        }

        private const string Keywords = "^(select|where|and|or|not|when|then|else|case|end|in|exists|is|like|between|on|by|from|as|return|values|set|having|distinct|all)$";

        private static bool IsWord(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == ':' || c == '$' || c == '#';
        }

        /// <summary>The start of the operand that ends before position i (a name, a call or a parenthesis), -1 for none or a factor.</summary>
        private static int Before(string mask, int i)
        {
            int j = i - 1;
            while (j >= 0 && char.IsWhiteSpace(mask[j])) j--;
            if (j >= 0 && mask[j] == ')')
            {
                for (int depth = 0; j >= 0; j--)
                {
                    if (mask[j] == ')') depth++;
                    else if (mask[j] == '(' && --depth == 0) break;
                }
                int k = j - 1, w;
                while (k >= 0 && char.IsWhiteSpace(mask[k])) k--;
                for (w = k; w >= 0 && IsWord(mask[w]); w--) { }
                if (w < k && !Regex.IsMatch(mask.Substring(w + 1, k - w), Keywords, RegexOptions.IgnoreCase)) j = w + 1;
            }
            else if (j >= 0 && IsWord(mask[j]))
            {
                while (j > 0 && IsWord(mask[j - 1])) j--;
            }
            else return -1;
            int p = j - 1;
            while (p >= 0 && char.IsWhiteSpace(mask[p])) p--;
            return j < 0 || (p >= 0 && (mask[p] == '*' || mask[p] == '/')) ? -1 : j;
        }

        /// <summary>The end of the term (factors joined by * and /) that starts at position k, -1 for none.</summary>
        private static int After(string mask, int k)
        {
            for (int j = k; ; j++)
            {
                while (j < mask.Length && char.IsWhiteSpace(mask[j])) j++;
                if (j >= mask.Length) return -1;
                if (mask[j] == '(') j = Close(mask, j) + 1;
                else if (IsWord(mask[j]))
                {
                    int w = j;
                    while (j < mask.Length && IsWord(mask[j])) j++;
                    if (Regex.IsMatch(mask.Substring(w, j - w), Keywords, RegexOptions.IgnoreCase)) return -1;
                    int q = j;
                    while (q < mask.Length && char.IsWhiteSpace(mask[q])) q++;
                    if (q < mask.Length && mask[q] == '(') j = Close(mask, q) + 1;
                }
                else return -1;
                int n = j;
                while (n < mask.Length && char.IsWhiteSpace(mask[n])) n++;
                if (n + 1 >= mask.Length || (mask[n] != '*' && mask[n] != '/') || mask[n + 1] == '*' || mask[n + 1] == '/') return j;
                j = n;
            }
        }

        /// <summary>Whether the first term of the expression is a date.</summary>
        private static bool IsDate(string expr, ICollection<string> dateColumns)
        {
            int end = After(Mask(expr, false), 0);
            if (end < 0 || Regex.IsMatch(Mask(expr.Substring(0, end), true), "[*/]")) return false;
            string t = expr.Substring(0, end).Trim();
            var call = Regex.Match(t, @"^([\w.$#]*)\s*\((.*)\)$", RegexOptions.Singleline);
            if (!call.Success)
                return Regex.IsMatch(t, "^(sysdate|systimestamp|current_date)$", RegexOptions.IgnoreCase) || dateColumns.Contains(t.Substring(t.LastIndexOf('.') + 1));
            string name = call.Groups[1].Value, inner = call.Groups[2].Value, top = Mask(inner, true);
            if (name.Length == 0)
            {
                var select = Regex.Match(top, @"^\s*select\s+(distinct\s+)?", RegexOptions.IgnoreCase);
                var from = Regex.Match(top, @"\bfrom\b|,", RegexOptions.IgnoreCase);
                return select.Success ? from.Success && IsDate(inner.Substring(select.Length, from.Index - select.Length), dateColumns) : IsDate(inner, dateColumns);
            }
            if (Regex.IsMatch(name, "^(to_date|trunc|add_months|last_day|next_day)$", RegexOptions.IgnoreCase)) return true;
            return Regex.IsMatch(name, "^(nvl|coalesce|greatest|least|max|min)$", RegexOptions.IgnoreCase) && Split(inner, ",", false).Any(a => IsDate(a, dateColumns));
        }

        private static string MarkOuter(string sql)
        {
            string mask = Mask(sql, false);
            var sb = new StringBuilder(sql);
            for (int i = mask.IndexOf("(+)", StringComparison.Ordinal); i >= 0; i = mask.IndexOf("(+)", i + 3, StringComparison.Ordinal))
            {
                sb.Remove(i, 3).Insert(i, Marker);
            }
            return sb.ToString();
        }

        /// <summary>Blanks quoted text (and, when nested is set, everything inside parentheses) so that searches see only the statement's own level.</summary>
        private static string Mask(string s, bool nested)
        {
            var m = new StringBuilder(s.Length);
            int depth = 0;
            char quote = '\0';
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (quote != '\0')
                {
                    bool closing = c == quote;
                    if (closing) quote = '\0';
                    m.Append(closing && !(depth > 0 && nested) ? c : ' ');
                    continue;
                }
                if (c == '\'' || c == '"')
                {
                    quote = c;
                    m.Append(depth > 0 && nested ? ' ' : c);
                    continue;
                }
                if (c == '(') { m.Append(depth > 0 && nested ? ' ' : c); depth++; continue; }
                if (c == ')') { depth--; m.Append(depth > 0 && nested ? ' ' : c); continue; }
                m.Append(depth > 0 && nested ? ' ' : c);
            }
            return m.ToString();
        }

        private static int Close(string mask, int open)
        {
            int depth = 0;
            for (int i = open; i < mask.Length; i++)
            {
                if (mask[i] == '(') depth++;
                else if (mask[i] == ')' && --depth == 0) return i;
            }
            return mask.Length - 1;
        }

        private static string Block(string s)
        {
            // inner statements first
            string mask = Mask(s, false);
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (mask[i] == '(')
                {
                    int j = Close(mask, i);
                    string inner = s.Substring(i + 1, j - i - 1);
                    sb.Append('(').Append(inner.Contains(Marker) ? Block(inner) : inner).Append(')');
                    i = j;
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            s = sb.ToString();
            if (!Mask(s, true).Contains(Marker)) return s;
            var parts = Split(s, @"\bUNION(\s+ALL)?\b", true);
            return string.Concat(parts.Select(p => Regex.IsMatch(p, @"^\s*UNION", RegexOptions.IgnoreCase) ? p : Select(p)));
        }

        /// <summary>Splits at the pattern found on the statement's own level; with keep, the separators stay at the head of the pieces.</summary>
        private static List<string> Split(string s, string pattern, bool keep)
        {
            string mask = Mask(s, true);
            var list = new List<string>();
            int last = 0;
            foreach (Match m in Regex.Matches(mask, pattern, RegexOptions.IgnoreCase))
            {
                list.Add(s.Substring(last, m.Index - last));
                if (keep) list.Add(s.Substring(m.Index, m.Length));
                last = m.Index + m.Length;
            }
            list.Add(s.Substring(last));
            return list;
        }

        private static string Select(string s)
        {
            string mask = Mask(s, true);
            var from = Regex.Match(mask, @"\bFROM\b", RegexOptions.IgnoreCase);
            var where = Regex.Match(mask, @"\bWHERE\b", RegexOptions.IgnoreCase);
            if (!from.Success || !where.Success || where.Index < from.Index) return s;
            int fromStart = from.Index + from.Length;
            int whereStart = where.Index + where.Length;
            var end = new Regex(@"\b(GROUP\s+BY|ORDER\s+BY|HAVING|CONNECT\s+BY|START\s+WITH|FOR\s+UPDATE)\b", RegexOptions.IgnoreCase).Match(mask, whereStart);
            int whereEnd = end.Success ? end.Index : s.Length;

            var items = Split(s.Substring(fromStart, where.Index - fromStart), ",", false).Select(x => x.Trim()).ToList();
            var conds = new List<string>();
            foreach (var c in Split(s.Substring(whereStart, whereEnd - whereStart), @"\bAND\b", false))
            {
                if (conds.Count > 0 && Regex.IsMatch(Mask(conds[conds.Count - 1], true), @"\bBETWEEN\b", RegexOptions.IgnoreCase)
                    && !Regex.IsMatch(Mask(conds[conds.Count - 1], true), @"\bBETWEEN\b.*\bAND\b", RegexOptions.IgnoreCase | RegexOptions.Singleline))
                    conds[conds.Count - 1] += " AND " + c;
                else
                    conds.Add(c);
            }

            var on = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            var rest = new List<string>();
            foreach (var c in conds)
            {
                var outer = Regex.Matches(c, @"(\w+)\s*\.\s*\w+\s*" + Marker).Cast<Match>().Select(m => m.Groups[1].Value)
                    .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                if (outer.Count == 1)
                {
                    if (!on.ContainsKey(outer[0])) on[outer[0]] = new List<string>();
                    on[outer[0]].Add(c.Replace(Marker, "").Trim());
                }
                else
                {
                    rest.Add(c.Replace(Marker, "").Trim());
                }
            }

            var inner = items.Where(i => !Aliases(i).Any(on.ContainsKey)).ToList();
            var pending = items.Where(i => Aliases(i).Any(on.ContainsKey)).ToList();
            var placed = new HashSet<string>(inner.SelectMany(Aliases), StringComparer.OrdinalIgnoreCase);
            var joined = new StringBuilder(inner.Count > 1 ? "(" + string.Join(", ", inner) + ")" : inner.FirstOrDefault() ?? "");
            while (pending.Count > 0)
            {
                var next = pending.FirstOrDefault(i =>
                {
                    var own = Aliases(i);
                    return own.Where(on.ContainsKey).SelectMany(a => on[a])
                        .SelectMany(c => Regex.Matches(c, @"(\w+)\s*\.\s*\w+").Cast<Match>().Select(m => m.Groups[1].Value))
                        .All(a => placed.Contains(a) || own.Contains(a, StringComparer.OrdinalIgnoreCase));
                }) ?? pending[0];
                pending.Remove(next);
                var own2 = Aliases(next);
                joined.Append(" LEFT JOIN ").Append(next).Append(" ON ")
                    .Append(string.Join(" AND ", own2.Where(on.ContainsKey).SelectMany(a => on[a])));
                foreach (var a in own2) placed.Add(a);
            }
            return s.Substring(0, fromStart) + " " + joined + (rest.Count > 0 ? " WHERE " + string.Join(" AND ", rest) : "") + " "
                + s.Substring(whereEnd);
        }

        /// <summary>The names a FROM item is known by: its alias, or the table name when it has none.</summary>
        private static List<string> Aliases(string item)
        {
            string mask = Mask(item, true);
            return Regex.Matches(mask, @"(?<![.\w])(\w+)\s*(?=$|\bON\b|\bLEFT\b|\bRIGHT\b|\bINNER\b|\bJOIN\b)", RegexOptions.IgnoreCase)
                .Cast<Match>().Select(m => m.Groups[1].Value)
                .Where(w => !Regex.IsMatch(w, "^(ON|LEFT|RIGHT|INNER|OUTER|JOIN)$", RegexOptions.IgnoreCase)).ToList();
        }
    }
}
