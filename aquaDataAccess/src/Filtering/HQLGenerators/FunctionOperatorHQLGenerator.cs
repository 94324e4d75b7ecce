/*
 * Translates a function operator into an HQL condition string, with one branch per supported
 * function type: relative date intervals, null or empty checks, LIKE-based text matches and two
 * custom functions. The first operand is rendered through the shared context, which dispatches it
 * to the matching generator and registers any constant as a named parameter. Comparisons built
 * here, such as those for the interval functions, go back into the context as new binary
 * operators. The branches that use the clock read DateTime.Now at generation time, so their text
 * depends on when the query is built. A null result means the function could not be expressed, and
 * group generators leave such parts out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using DevExpress.Data.Filtering;
using aqua.DataAccess.NHibernateSupport;
using NHibernate;
using aqua.Exceptions;
using aqua.Utils;
using aqua.Dto.Customization;
using aqua.Fields;
using aqua.DataAccess.Caching;
using aqua.Dto;

namespace aqua.DataAccess.Filtering.HQLGenerators
{
    public class FunctionOperatorHQLGenerator : IOperatorHQLGenerator
    {
        #region Properties
        private FunctionOperator _Operator;
        private OperatorHQLContext _Context;
        #endregion

        public FunctionOperatorHQLGenerator(FunctionOperator _operator, OperatorHQLContext _context)
        {
            _Operator = _operator;
            _Context = _context;
        }

        public string GetQueryString()
        {
            // Operands[0] is read right below, so this guard has to stay first.
            if (_Operator.Operands.Count == 0)
            {
                // Happens when filters have been initialized but not filled yet

                return null;
            }
            // For a property operand this goes through the parameterless property generator, which
            // truncates DateTime properties, so a date column arrives here as
            // dateonly(prefix.Property).
            string operand = _Context.GetQueryString(_Operator.Operands[0]);
            if (operand == null)
            {
                // This happens for example when attempting to get a report with a not supported reference or one that is disabled for reports

                return null;
            }

            // Needed to escape like patterns and build like expressions
            IDataFetchDialect dialect = NHibernateHelper.GetCurrentSession().GetSessionImplementation().Factory.Dialect as IDataFetchDialect;

            // The as-cast above leaves dialect null for dialects without IDataFetchDialect; only
            // the Contains, StartsWith and EndsWith branches use it. The year-only checks compare
            // against the current year Y: operand o.Due gives YEAR(o.Due)>Y, so anything from next
            // year on matches.
            if (_Operator.OperatorType == FunctionOperatorType.IsOutlookIntervalBeyondThisYear)
            {
                return "YEAR(" + operand + ")>" + DateTime.Now.Year.ToString();
            }
            if (_Operator.OperatorType == FunctionOperatorType.IsOutlookIntervalPriorThisYear)
            {
                return "YEAR(" + operand + ")<" + DateTime.Now.Year.ToString();
            }
            // Earlier this year pairs a strict Less comparison with the current moment, built by
            // the context as an ordinary binary operator with DateTime.Now as the value operand,
            // with a same-year check.
            if (_Operator.OperatorType == FunctionOperatorType.IsOutlookIntervalEarlierThisYear)
            {
                BinaryOperator bin = new BinaryOperator();
                bin.LeftOperand = _Operator.Operands[0];
                bin.RightOperand = DateTime.Now;
                bin.OperatorType = BinaryOperatorType.Less;
                return "(" + _Context.GetQueryString(bin) + " AND YEAR(" + operand + ")=" + DateTime.Now.Year.ToString() + ")";
            }
            if (_Operator.OperatorType == FunctionOperatorType.IsOutlookIntervalLaterThisYear)
            {
                BinaryOperator bin = new BinaryOperator();
                bin.LeftOperand = _Operator.Operands[0];
                bin.RightOperand = DateTime.Now;
                bin.OperatorType = BinaryOperatorType.Greater;
                return "(" + _Context.GetQueryString(bin) + " AND YEAR(" + operand + ")=" + DateTime.Now.Year.ToString() + ")";
            }
            // The month variants add a MONTH check, so only the earlier or later part of the
            // current calendar month matches.
            if (_Operator.OperatorType == FunctionOperatorType.IsOutlookIntervalEarlierThisMonth)
            {
                BinaryOperator bin = new BinaryOperator();
                bin.LeftOperand = _Operator.Operands[0];
                bin.RightOperand = DateTime.Now;
                bin.OperatorType = BinaryOperatorType.Less;
                return "(" + _Context.GetQueryString(bin) + " AND YEAR(" + operand + ")=" + DateTime.Now.Year.ToString() +
                    " AND MONTH(" + operand + ")=" + DateTime.Now.Month.ToString() + ")";
            }
            if (_Operator.OperatorType == FunctionOperatorType.IsOutlookIntervalLaterThisMonth)
            {
                BinaryOperator bin = new BinaryOperator();
                bin.LeftOperand = _Operator.Operands[0];
                bin.RightOperand = DateTime.Now;
                bin.OperatorType = BinaryOperatorType.Greater;
                return "(" + _Context.GetQueryString(bin) + " AND YEAR(" + operand + ")=" + DateTime.Now.Year.ToString() +
                    " AND MONTH(" + operand + ")=" + DateTime.Now.Month.ToString() + ")";
            }
            // Week numbers come from the de-DE culture's calendar with weeks starting on Monday
            // and week 1 being the first week with at least four days in the new year. The
            // WEEK(...) comparison only lines up if the query's WEEK function counts weeks the
            // same way.
            if (_Operator.OperatorType == FunctionOperatorType.IsOutlookIntervalEarlierThisWeek)
            {
                BinaryOperator bin = new BinaryOperator();
                bin.LeftOperand = _Operator.Operands[0];
                bin.RightOperand = DateTime.Now;
                bin.OperatorType = BinaryOperatorType.Less;
                int weekOfYear = CultureInfo.GetCultureInfo("de-DE").Calendar.GetWeekOfYear(DateTime.Now, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                return "(" + _Context.GetQueryString(bin) + " AND YEAR(" + operand + ")=" + DateTime.Now.Year.ToString() +
                " AND WEEK(" + operand + ")=" + weekOfYear.ToString() + ")";
            }
            if (_Operator.OperatorType == FunctionOperatorType.IsOutlookIntervalLaterThisWeek)
            {
                BinaryOperator bin = new BinaryOperator();
                bin.LeftOperand = _Operator.Operands[0];
                bin.RightOperand = DateTime.Now;
                bin.OperatorType = BinaryOperatorType.Greater;
                int weekOfYear = CultureInfo.GetCultureInfo("de-DE").Calendar.GetWeekOfYear(DateTime.Now, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                return "(" + _Context.GetQueryString(bin) + " AND YEAR(" + operand + ")=" + DateTime.Now.Year.ToString() +
                " AND WEEK(" + operand + ")=" + weekOfYear.ToString() + ")";
            }
            // Last week takes the date seven days back and matches both its year and its week
            // number. For example, if now is in week 10, this yields WEEK = 9 together with the
            // year of that earlier date.
            if (_Operator.OperatorType == FunctionOperatorType.IsOutlookIntervalLastWeek)
            {
                DateTime dt = DateTime.Now.AddDays(-7);
                int weekOfYear = CultureInfo.GetCultureInfo("de-DE").Calendar.GetWeekOfYear(dt, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                return "(YEAR(" + operand + ")=" + dt.Year.ToString() +
                " AND WEEK(" + operand + ")=" + weekOfYear.ToString() + ")";
            }
            // Next week mirrors last week, using the date seven days ahead.
            if (_Operator.OperatorType == FunctionOperatorType.IsOutlookIntervalNextWeek)
            {
                DateTime dt = DateTime.Now.AddDays(7);
                int weekOfYear = CultureInfo.GetCultureInfo("de-DE").Calendar.GetWeekOfYear(dt, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                return "(YEAR(" + operand + ")=" + dt.Year.ToString() +
                " AND WEEK(" + operand + ")=" + weekOfYear.ToString() + ")";
            }
            // Today is matched by comparing year, month and day separately rather than by a date
            // range.
            if (_Operator.OperatorType == FunctionOperatorType.IsOutlookIntervalToday)
            {
                return "(YEAR(" + operand + ")=" + DateTime.Now.Year.ToString() + " AND MONTH(" + operand + ")=" + DateTime.Now.Month.ToString() + " AND DAY(" + operand + ")=" + DateTime.Now.Day.ToString() + ")";
            }
            if (_Operator.OperatorType == FunctionOperatorType.IsOutlookIntervalTomorrow)
            {
                // AddDays handles month and year roll-over, so on the last day of a month tomorrow
                // yields day 1 of the next month.
                DateTime dt = DateTime.Now.AddDays(1);
                return "(YEAR(" + operand + ")=" + dt.Year.ToString() + " AND MONTH(" + operand + ")=" + dt.Month.ToString() + " AND DAY(" + operand + ")=" + dt.Day.ToString() + ")";
            }
            if (_Operator.OperatorType == FunctionOperatorType.IsOutlookIntervalYesterday)
            {
                DateTime dt = DateTime.Now.AddDays(-1);
                return "(YEAR(" + operand + ")=" + dt.Year.ToString() + " AND MONTH(" + operand + ")=" + dt.Month.ToString() + " AND DAY(" + operand + ")=" + dt.Day.ToString() + ")";
            }
            // A column counts as null when it is null or its data length is zero, so empty strings
            // match too. Reference columns flagged by the context also accept 0: o.StorageId
            // becomes "( ( o.StorageId is null or datalength(o.StorageId)=0) or o.StorageId = 0
            // )".
            if (_Operator.OperatorType == FunctionOperatorType.IsNull)
            {
                string output = "( " + operand + " is null or datalength(" + operand + ")=0)";
                if (_Context.IsNullZeroProperty(operand))
                {
                    // Nullable reference properties have integer type in database and so can have a zero-value
                    output = "( " + output + " or " + operand + " = 0 )";
                }
                return output;
            }
            // IsNullOrEmpty produces exactly the same text as IsNull.
            if (_Operator.OperatorType == FunctionOperatorType.IsNullOrEmpty)
            {
                string output = "( " + operand + " is null or datalength(" + operand + ")=0)";
                if (_Context.IsNullZeroProperty(operand))
                {
                    // Nullable reference properties have integer type in database and so can have a zero-value
                    output = "( " + output + " or " + operand + " = 0 )";
                }
                return output;
            }
            if (_Operator.OperatorType == FunctionOperatorType.Contains)
            {
                // This renders the unescaped value and registers it as its own parameter. The null
                // check uses it, and the multi-choice branch later uses it for the exact-equality
                // test.
                string con = _Operator.Operands.Count > 1 ? _Context.GetQueryString(_Operator.Operands[1]) : null;
                if (con == null)
                {
                    // This happens for example when attempting to get a report with a not supported reference or one that is disabled for reports

                    return null;
                }
                // The second operand must be a value operand holding a string, otherwise the cast
                // throws. The escaped copy gets a second parameter key, so one search value
                // becomes two query parameters.
                OperandValue conOp = new OperandValue(dialect.GetEscapedForLikePattern((string)((OperandValue)_Operator.Operands[1]).Value));
                string stringContained = con;

                con = _Context.GetQueryString(conOp); // Use the value escaped for like patterns

                bool isMultichoice = false;
                // Multi-choice detection needs the project template, so without a project id the
                // plain substring match is used.
                if(_Context.ProjectId != null)
                {
                    string qs = operand;
                    aqua.Dto.ObjectType t = ObjectTypeHelper.GetObjectTypeForType(_Context.ObjectType);

                    // This strips "prefix." from the operand. With prefix o and operand o.Colors,
                    // Remove deletes two characters (the prefix length plus the dot) and leaves
                    // Colors. If the prefix is absent, the text is used as it is.
                    int idxPrefix = qs.IndexOf(_Context.ObjectPrefix);
                    string property = idxPrefix < 0 ? qs : qs.Remove(idxPrefix, _Context.ObjectPrefix.Length + 1);
                    ReferenceFieldSet fieldset = new ReferenceFieldSet(ProjectTemplateEagerCache.Instance.GetBareProjectTemplateByProjectId((int)_Context.ProjectId));
                    ReferenceField field = fieldset.GetFieldByPropertyName(property, t);
                    // A property without a matching reference field counts as single-choice.
                    isMultichoice = (field?.IsMultiChoice == true);
                }
                if (isMultichoice)
                {
                    // The patterns treat the stored value as entries separated by "; ", so a
                    // choice must equal the whole text, or be the first, a middle or the last
                    // entry. Searching green matches "red; green; blue" through the middle pattern
                    // but not "evergreen; red".
                    string output = "( " + operand + " IS NOT NULL AND ";
                        output += "( " + operand + " = " + stringContained;
                        output += " OR " + operand + dialect.GetLikeExpression("concat("+con+", ';%')");
                        output += " OR " + operand + dialect.GetLikeExpression("concat('%; ', "+con+", ';%')");
                        output += " OR " + operand + dialect.GetLikeExpression("concat('%; ', "+con+")");
                        output += ") )";
                       return output;
                }
                else
                {
                    // Single values use a plain substring match on the escaped value, guarded by
                    // IS NOT NULL.
                    return "( " + operand + " IS NOT NULL AND " + operand + dialect.GetLikeExpression("concat('%', "+con+", '%')") + ")";
                }
            }
            if (_Operator.OperatorType == FunctionOperatorType.StartsWith)
            {
                string con = _Operator.Operands.Count > 1 ? _Context.GetQueryString(_Operator.Operands[1]) : null;
                if (con == null)
                {
                    // This happens for example when attempting to get a report with a not supported reference or one that is disabled for reports

                    return null;
                }
                OperandValue conOp = new OperandValue(dialect.GetEscapedForLikePattern((string)((OperandValue)_Operator.Operands[1]).Value));
                con = _Context.GetQueryString(conOp); // Use the value escaped for like patterns

                // StartsWith appends %, so the escaped value has to appear at the start of the
                // column.
                return "( " + operand + " is not null and " + operand + dialect.GetLikeExpression("concat("+con+", '%')") + ")";
            }
            if (_Operator.OperatorType == FunctionOperatorType.EndsWith)
            {
                string con = _Operator.Operands.Count > 1 ? _Context.GetQueryString(_Operator.Operands[1]) : null;
                if (con == null)
                {
                    // This happens for example when attempting to get a report with a not supported reference or one that is disabled for reports

                    return null;
                }
                OperandValue conOp = new OperandValue(dialect.GetEscapedForLikePattern((string)((OperandValue)_Operator.Operands[1]).Value));
                con = _Context.GetQueryString(conOp); // Use the value escaped for like patterns

                // EndsWith prepends % instead, so the value has to appear at the end.
                return "( " + operand + " is not null and " + operand + dialect.GetLikeExpression("concat('%', "+con+")") + ")";
            }
            if (_Operator.OperatorType == FunctionOperatorType.Custom)
            {
                // For custom functions Operands[0] holds the function name, so the operand
                // computed at the top is that name's parameter and not a column. The Like branch
                // replaces it with Operands[1].
                var operandValue = _Operator.Operands[0] as OperandValue;
                if (operandValue.Value != null && operandValue.Value.ToString() == "Like")
                {
                    operand = _Context.GetQueryString(_Operator.Operands[1]);
                    string con = _Operator.Operands.Count > 2 ? _Context.GetQueryString(_Operator.Operands[2]) : null;
                    if (con == null)
                    {
                        // This happens for example when attempting to get a report with a not supported reference or one that is disabled for reports

                        return null;
                    }
                    // The pattern from Operands[2] is bound without like-escaping, so its own
                    // wildcards take effect. str() turns the column into text before matching.
                    return "str(" + operand + ") like " + con + " ";
                }
                else if (operandValue.Value != null && operandValue.Value.ToString() == "FullTextSearch")
                {
                    // The raw search term has to be a ConstantValue in Operands[1].
                    string searchTerm = ((OperandValue)(_Operator.Operands[1] as ConstantValue)).Value.ToString();
                    string sqlsearchTerm = SearchDataManager.createSearchTerm(FullTextSearchHelper.ExtractSearchTokens(searchTerm));
                    if (String.IsNullOrWhiteSpace(sqlsearchTerm))
                    {
                        // A search term that yields no tokens sets no restriction, because 1=1
                        // matches every row.
                        return "1=1";
                    }

                    ObjectType objectType = ObjectTypeHelper.GetObjectTypeForType(_Context.ObjectType);
                    BaseObjectTemplate template = null;
                    // Without a project the template stays null, and the helper receives false as
                    // its last flag.
                    if (_Context.ProjectId != null)
                    {
                        ProjectTemplate bareTemplate = ProjectTemplateEagerCache.Instance.GetBareProjectTemplateByProjectId((int)_Context.ProjectId);
                        template = bareTemplate.GetBaseObjectTemplateByType(objectType);
                    }

                    // Determine which fields can be used for full text search
                    List<string> propertiesNames = FullTextSearchHelper.SearchablePropertiesByTemplate(template, true, true, template != null);
                    List<string> propertiesNamesString, propertiesNamesNotString;
                    // Searchable columns are split by type. String columns go into a full-text
                    // operator, which the dialect turns into its own syntax. Ids found in the term
                    // are matched against Id instead.
                    SearchDataManager.GetSearchableColumnNamesForObjectType(objectType, propertiesNames, out propertiesNamesString, out propertiesNamesNotString);

                    CriteriaOperator strings = null;
                    if (propertiesNamesString.Count > 0)
                    {
                        strings = new FullTextSearchOperator(
                            propertiesNamesString,
                            sqlsearchTerm);
                    }
                    int[] numbers;
                    IdTypeHolder[] guids;
                    FullTextSearchHelper.ExtractIds(searchTerm, null, out numbers, out guids);
                    CriteriaOperator not_strings = null;
                    if (numbers.Length > 0 || guids.Length > 0)
                    {
                        // Guid holders contribute their integer Id, and Union drops duplicates:
                        // numbers {5, 7} plus a guid holder with Id 7 give Id IN (5, 7).
                        int[] ints = numbers
                            .Union(guids.Select(o => o.Id)).ToArray();
                        not_strings = new InOperator("Id",
                            ints.AsEnumerable());
                    }

                    // Text matches and id matches are joined with OR, so a row qualifies through
                    // either one. When neither exists, the function yields null and is left out of
                    // the query.
                    CriteriaOperator criterium = null;
                    if (strings != null && not_strings == null)
                    {
                        criterium = strings;
                    }
                    else if (strings == null && not_strings != null)
                    {
                        criterium = not_strings;
                    }
                    else if (strings != null && not_strings != null)
                    {
                        criterium = new GroupOperator(GroupOperatorType.Or, strings, not_strings);
                    }
                    else
                    {
                        return null;
                    }
                    // The combined criterion goes back through the context, which dispatches it to
                    // the full-text, IN and group generators.
                    return _Context.GetQueryString(criterium);
                }

            }
            // Every other function type yields null.
            return null;
        }
    }
}
