// Small working stand-in for a Jira server, written from this project's Jira calls: the issue search.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace JiraServer
{
    /// <summary>
    /// The part of JQL the callers use: clauses joined by "and" (field =, !=, &gt;, &gt;=, &lt;, &lt;=, in (…))
    /// on project, type, status, key, id, created and updated, then "order by" a field asc or desc,
    /// e.g. <c>Project="PRJ" and Type=1 and updated&gt;="2024-01-02 03:04" order by updated asc</c>.
    /// </summary>
    public static class Jql
    {
        private static readonly Regex _Clause = new Regex(
            "^\\s*(?<field>\\w+)\\s*(?<op>!=|>=|<=|=|>|<|\\bin\\b)\\s*(?<value>\"[^\"]*\"|\\([^)]*\\)|[^\\s()]+)\\s*$", RegexOptions.IgnoreCase);

        public static List<Issue> Search(JiraData _data, string _jql)
        {
            string query = _jql ?? "";
            string orderField = "key";
            bool descending = false;
            Match order = Regex.Match(query, "\\s*order\\s+by\\s+(?<field>\\w+)(\\s+(?<dir>asc|desc))?\\s*$", RegexOptions.IgnoreCase);
            if (order.Success)
            {
                orderField = order.Groups["field"].Value.ToLowerInvariant();
                descending = order.Groups["dir"].Value.Equals("desc", StringComparison.OrdinalIgnoreCase);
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
                    string rawValue = match.Groups["value"].Value;
                    List<string> values = (rawValue.StartsWith("(") ? rawValue.Trim('(', ')').Split(',') : new[] { rawValue })
                        .Select(v => Normalize(_data, field, v.Trim().Trim('"'))).ToList();
                    Func<Issue, IComparable> getter = Getter(_data, field);
                    issues = issues.Where(issue => Matches(getter(issue), op, values, field)).ToList();
                }
            }
            Func<Issue, IComparable> orderBy = Getter(_data, orderField);
            return (descending ? issues.OrderByDescending(orderBy) : issues.OrderBy(orderBy)).ThenBy(i => int.Parse(i.Id)).ToList();
        }

        private static Func<Issue, IComparable> Getter(JiraData _data, string _field)
        {
            switch (_field)
            {
                case "project": return i => _data.ProjectByIdOrKey(i.ProjectId).Key;
                case "type":
                case "issuetype": return i => i.TypeId;
                case "status": return i => i.StatusId;
                case "id": return i => long.Parse(i.Id);
                case "key": return i => i.Key;
                case "created": return i => i.Created;
                case "updated": return i => i.Updated;
                default:
                    throw new JiraError(400, "Field '" + _field + "' does not exist or you do not have permission to view it.");
            }
        }

        /// <summary>A project by id, key or name is its key; a type or status by name is its id.</summary>
        private static string Normalize(JiraData _data, string _field, string _value)
        {
            IEnumerable<Named> known = null;
            switch (_field)
            {
                case "project": known = _data.Projects.Select(p => new Named { Id = p.Key, Name = p.Name + "\n" + p.Id }); break;
                case "type":
                case "issuetype": known = _data.IssueTypes; break;
                case "status": known = _data.Statuses; break;
                default: return _value;
            }
            Named match = known.FirstOrDefault(k => string.Equals(k.Id, _value, StringComparison.OrdinalIgnoreCase) || k.Name.Split('\n').Any(n => string.Equals(n, _value, StringComparison.OrdinalIgnoreCase)));
            if (match == null)
            {
                throw new JiraError(400, "The value '" + _value + "' does not exist for the field '" + _field + "'.");
            }
            return match.Id;
        }

        private static bool Matches(IComparable _actual, string _op, List<string> _values, string _field)
        {
            if (_op == "in")
            {
                return _values.Any(v => Compare(_actual, v, _field) == 0);
            }
            int comparison = Compare(_actual, _values[0], _field);
            switch (_op)
            {
                case "=": return comparison == 0;
                case "!=": return comparison != 0;
                case ">": return comparison > 0;
                case ">=": return comparison >= 0;
                case "<": return comparison < 0;
                default: return comparison <= 0;
            }
        }

        /// <summary>Compares an issue's value with a JQL value: dates "yyyy-MM-dd[ HH:mm]", numbers, names.</summary>
        private static int Compare(IComparable _actual, string _value, string _field)
        {
            if (_actual is DateTime)
            {
                DateTime date;
                if (!DateTime.TryParseExact(_value, new[] { "yyyy-MM-dd HH:mm", "yyyy/MM/dd HH:mm", "yyyy-MM-dd", "yyyy/MM/dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    throw new JiraError(400, "Date value '" + _value + "' for field '" + _field + "' is invalid.");
                }
                return ((DateTime)_actual).CompareTo(date);
            }
            if (_actual is long)
            {
                return ((long)_actual).CompareTo(long.Parse(_value, CultureInfo.InvariantCulture));
            }
            return string.Compare((string)_actual, _value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
