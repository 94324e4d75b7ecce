// Small working stand-in for a Jira server, written from this project's Jira calls: the issue search.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace JiraServer
{
    /// <summary>
    /// The part of JQL the callers use: clauses joined by "and" (field = or &gt;=) on project, type and
    /// updated, then "order by" a field asc,
    /// e.g. <c>Project="PRJ" and Type=1 and updated&gt;="2024-01-02 03:04" order by updated asc</c>.
    /// </summary>
    public static class Jql
    {
        /// <summary>
        /// Only the operators = and &gt;= are read, and clauses can be joined only by "and". Jira
        /// also accepts operators such as !=, &lt;, in and ~, and the word "or"; a clause using any
        /// of these fails this pattern, and the search then answers with a 400 error.
        /// </summary>
        private static readonly Regex _Clause = new Regex(
            "^\\s*(?<field>\\w+)\\s*(?<op>>=|=)\\s*(?<value>\"[^\"]*\"|[^\\s()]+)\\s*$", RegexOptions.IgnoreCase);

        public static List<Issue> Search(JiraData _data, string _jql)
        {
            string query = _jql ?? "";
            string orderField = "key";
            // Only one field in ascending order is read. Jira also accepts desc and several sort
            // fields; here either leaves the order text inside the last clause, and that clause
            // then fails with a 400 error.
            Match order = Regex.Match(query, "\\s*order\\s+by\\s+(?<field>\\w+)(\\s+asc)?\\s*$", RegexOptions.IgnoreCase);
            if (order.Success)
            {
                orderField = order.Groups["field"].Value.ToLowerInvariant();
                query = query.Substring(0, order.Index);
            }

            IEnumerable<Issue> issues = _data.Issues;
            if (query.Trim().Length > 0)
            {
                foreach (string clause in Regex.Split(query, "\\s+and\\s+", RegexOptions.IgnoreCase))
                {
                    Match match = _Clause.Match(clause);
                    if (!match.Success)
                    {
                        throw new JiraError(400, "Error in the JQL Query: cannot read '" + clause.Trim() + "'.");
                    }
                    string field = match.Groups["field"].Value.ToLowerInvariant();
                    string op = match.Groups["op"].Value.ToLowerInvariant();
                    string value = Normalize(_data, field, match.Groups["value"].Value.Trim('"'));
                    Func<Issue, IComparable> getter = Getter(_data, field);
                    issues = issues.Where(issue => Matches(getter(issue), op, value, field)).ToList();
                }
            }
            Func<Issue, IComparable> orderBy = Getter(_data, orderField);
            return issues.OrderBy(orderBy).ThenBy(i => int.Parse(i.Id)).ToList();
        }

        private static Func<Issue, IComparable> Getter(JiraData _data, string _field)
        {
            switch (_field)
            {
                case "project": return i => _data.ProjectByIdOrKey(i.ProjectId).Key;
                case "type": return i => i.TypeId;
                case "key": return i => i.Key;
                case "updated": return i => i.Updated;
                default:
                    throw new JiraError(400, "Field '" + _field + "' does not exist or you do not have permission to view it.");
            }
        }

        /// <summary>A project by its key, a type by its id; an unknown one is refused.</summary>
        private static string Normalize(JiraData _data, string _field, string _value)
        {
            IEnumerable<Named> known = null;
            switch (_field)
            {
                case "project": known = _data.Projects.Select(p => new Named { Id = p.Key }); break;
                case "type": known = _data.IssueTypes; break;
                default: return _value;
            }
            Named match = known.FirstOrDefault(k => string.Equals(k.Id, _value, StringComparison.OrdinalIgnoreCase));
            if (match == null)
            {
                throw new JiraError(400, "The value '" + _value + "' does not exist for the field '" + _field + "'.");
            }
            return match.Id;
        }

        private static bool Matches(IComparable _actual, string _op, string _value, string _field)
        {
            int comparison = Compare(_actual, _value, _field);
            return _op == "=" ? comparison == 0 : comparison >= 0;
        }

        /// <summary>Compares an issue's value with a JQL value: dates "yyyy-MM-dd HH:mm", keys and ids.</summary>
        private static int Compare(IComparable _actual, string _value, string _field)
        {
            if (_actual is DateTime)
            {
                DateTime date;
                // Only the form "yyyy-MM-dd HH:mm" is accepted. Jira also accepts a date without a
                // time, dates written with slashes and relative periods such as -1d.
                if (!DateTime.TryParseExact(_value, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    throw new JiraError(400, "Date value '" + _value + "' for field '" + _field + "' is invalid.");
                }
                return ((DateTime)_actual).CompareTo(date);
            }
            return string.Compare((string)_actual, _value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
