// Stand-in for the outside data-access library DataProvider: the Oracle server it talked to is replaced by
// MariaDB in Oracle mode, which reads some of Oracle's SQL otherwise. Before a statement is sent this turns "(+)"
// outer joins into LEFT JOINs and "dual X" into a one-row derived table X, quotes the column name KEY (reserved in
// MariaDB), spaces "--" comments, sends a one-argument TO_CHAR of any value as CONCAT and a one-argument TO_DATE of
// a date as its day number (so that the difference of two is in days, as Oracle's date difference), writes
// NULLS FIRST/LAST out, and turns ":NAME" binds into the "@NAME" parameters of MySqlConnector.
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
        /// Quotes the bare column name KEY, which Oracle allows and MariaDB reserves, and puts the space after "--" that
        /// MariaDB needs to see a comment.
        /// </summary>
        public static string Words(string sql)
        {
            string mask = Mask(sql, false);
            var sb = new StringBuilder(sql);
            foreach (Match m in Regex.Matches(mask, @"(?<![\w.@:""])key(?![\w""])|--(?=\S)", RegexOptions.IgnoreCase).Cast<Match>().Reverse())
            {
                sb.Remove(m.Index, m.Length).Insert(m.Index, m.Value == "--" ? "-- " : "\"KEY\"");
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
