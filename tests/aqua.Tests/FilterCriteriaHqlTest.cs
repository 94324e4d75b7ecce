/*
 * Tests how FilterCriteria turns a DevExpress criteria operator into an HQL condition and which
 * values it binds as query parameters. The test constructor installs a chain of InterfaceFake
 * objects in the static ServiceLocator, so that the current session's factory returns
 * FilterTestDialect. Query then builds the condition text for alias "o" over FilterItem, and
 * BoundParameters replays SetParameters against a recording IQuery. Each test checks the HQL text,
 * the bound names and values, or both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.DataAccess;
using aqua.DataAccess.Filtering;
using aqua.DataAccess.Filtering.HQLGenerators;
using aqua.DataAccess.NHibernateSupport;
using aqua.DI;
using aqua.Exceptions;
using DevExpress.Data.Filtering;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Engine;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// The HQL condition that the filter code builds from a criteria filter (the filters of
    /// folders, reports and dashboards), and the values it binds as query parameters.
    /// </summary>
    public class FilterCriteriaHqlTest
    {
        /// <summary>An item with the property kinds the filters use.</summary>
        public class FilterItem
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int Status { get; set; }
            public DateTime Created { get; set; }
            /// <summary>
            /// Due is nullable, so the Between test also covers a DateTime? property.
            /// </summary>
            public DateTime? Due { get; set; }
        }

        /// <summary>A PostgreSQL dialect with the like and natural sorting forms the filter code asks for.</summary>
        public class FilterTestDialect : NHibernate.Dialect.PostgreSQL83Dialect, IDataFetchDialect, INaturalStringSortingDialect
        {
            public string GetEscapedForLikePattern(string value)
            {
                // The backslash is doubled first, so the backslashes added for % and _ are not
                // doubled again: "a%b" becomes "a\%b", the value the Contains test expects.
                return value.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
            }

            public string GetLikeExpression(string pattern)
            {
                // The escape clause names the backslash that GetEscapedForLikePattern puts in
                // front of wildcards.
                return " like " + pattern + " escape '\\'";
            }

            public string GetFunctionStringForNaturalSorting(BinaryOperator _operator, OperatorHQLContext _context)
            {
                // This returns only the compare call; the filter code adds the comparison with
                // zero, as in "natural_compare(o.Name, :fcp_6731)<0".
                return "natural_compare(" + _context.GetQueryString(_operator.LeftOperand) + ", " + _context.GetQueryString(_operator.RightOperand) + ")";
            }
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so this runs before every test and replaces
        /// the provider in the static ServiceLocator.
        /// </summary>
        public FilterCriteriaHqlTest()
        {
            // The generators read the dialect from the current session's factory.
            var dialect = new FilterTestDialect();
            // Each fake answers a single member name and returns null for all others, so
            // InterfaceFake falls back to the proxy itself or to a default value.
            var factory = new InterfaceFake<ISessionFactoryImplementor>((m, a) => m.Name == "get_Dialect" ? dialect : null);
            var implementor = new InterfaceFake<ISessionImplementor>((m, a) => m.Name == "get_Factory" ? factory.Instance : null);
            var session = new InterfaceFake<ISession>((m, a) => m.Name == "GetSessionImplementation" ? implementor.Instance : null);
            var helper = new InterfaceFake<INHibernateHelper>((m, a) => m.Name == "GetCurrentSession" ? session.Instance : null);
            var services = new ServiceCollection();
            services.AddSingleton(helper.Instance);
            ServiceLocator.SetServiceProvider(services.BuildServiceProvider());
        }

        private static string Query(FilterCriteria criteria)
        {
            // The two null arguments are passed unchanged to GetQuery; a non-empty result starts
            // with " AND (".
            return criteria.GetQuery("o", typeof(FilterItem), null, null);
        }

        private static List<KeyValuePair<string, object>> BoundParameters(FilterCriteria criteria)
        {
            // The fake records every call in order, so the list keeps the order in which
            // SetParameters bound the values.
            var query = new InterfaceFake<IQuery>();
            criteria.SetParameters(query.Instance);
            return query.Calls
                .Where(c => c.Key == "SetParameter" || c.Key == "SetParameterList")
                .Select(c => new KeyValuePair<string, object>((string)c.Value[0], c.Value[1]))
                .ToList();
        }

        [Fact]
        public void ComparisonBecomesConditionWithBoundParameter()
        {
            // The parser turns the doubled quote into a single quote. The whole text then appears
            // only as the bound value, never in the HQL.
            var criteria = new FilterCriteria(CriteriaOperator.Parse("[Name] = 'x''; drop table User'"));

            Assert.Equal(" AND (o.Name=:fcp_6730)", Query(criteria));
            var parameters = BoundParameters(criteria);
            Assert.Single(parameters);
            Assert.Equal("fcp_6730", parameters[0].Key);
            Assert.Equal("x'; drop table User", parameters[0].Value);
        }

        [Fact]
        public void GroupsAndInListsKeepTheirStructure()
        {
            var criteria = new FilterCriteria(CriteriaOperator.Parse("[Name] = 'x' And [Status] In (1, 2) Or Not [Status] = 3"));

            // The grouping shows that And binds tighter than Or, and that each In element gets its
            // own parameter.
            Assert.Equal(" AND (((o.Name=:fcp_6730 AND o.Status IN( :fcp_6731,:fcp_6732)) OR (NOT o.Status=:fcp_6733)))", Query(criteria));
            Assert.Equal(new object[] { "x", 1, 2, 3 }, BoundParameters(criteria).Select(p => p.Value).ToArray());
        }

        [Fact]
        public void DatesAtMidnightCompareByDayOnly()
        {
            // A date with no time part compares via dateonly(...), while a time of 10:30 keeps the
            // plain column comparison.
            Assert.Equal(" AND (dateonly(o.Created)>=:fcp_6730)", Query(new FilterCriteria(CriteriaOperator.Parse("[Created] >= #2020-01-31#"))));
            Assert.Equal(" AND (o.Created>=:fcp_6730)", Query(new FilterCriteria(CriteriaOperator.Parse("[Created] >= #2020-01-31 10:30:00#"))));

            var between = new FilterCriteria(CriteriaOperator.Parse("[Due] Between(#2020-01-01#, #2020-12-31#)"));
            Assert.Equal(" AND (dateonly(o.Due) BETWEEN :fcp_6730 AND :fcp_6731)", Query(between));
            Assert.Equal(new object[] { new DateTime(2020, 1, 1), new DateTime(2020, 12, 31) }, BoundParameters(between).Select(p => p.Value).ToArray());
        }

        [Fact]
        public void ContainsEscapesTheLikePattern()
        {
            var criteria = new FilterCriteria(CriteriaOperator.Parse("Contains([Name], 'a%b')"));

            // The column must be non-null and must match the escaped value wrapped in % wildcards,
            // using the dialect's like form.
            Assert.Equal(" AND (( o.Name IS NOT NULL AND o.Name like concat('%', :fcp_6731, '%') escape '\\'))", Query(criteria));
            var parameters = BoundParameters(criteria);
            Assert.Equal("a\\%b", parameters.Single(p => p.Key == "fcp_6731").Value);
        }

        [Fact]
        public void IsNullAlsoMatchesEmptyValues()
        {
            // Is Null also matches values whose datalength is zero, with no parameter bound.
            Assert.Equal(" AND (( o.Name is null or datalength(o.Name)=0))", Query(new FilterCriteria(CriteriaOperator.Parse("[Name] Is Null"))));
        }

        [Fact]
        public void ArrayValueBecomesInListBoundAsParameterList()
        {
            // An array on an Equal operator becomes a single IN parameter bound through
            // SetParameterList, not one parameter per element.
            var criteria = new FilterCriteria(new BinaryOperator("Status", new[] { 1, 2 }, BinaryOperatorType.Equal));

            Assert.Equal(" AND (o.Status IN (:fcp_6730))", Query(criteria));
            var query = new InterfaceFake<IQuery>();
            criteria.SetParameters(query.Instance);
            var list = query.Calls.Single(c => c.Key == "SetParameterList");
            Assert.Equal("fcp_6730", list.Value[0]);
            Assert.Equal(new object[] { 1, 2 }, ((System.Collections.IEnumerable)list.Value[1]).Cast<object>().ToArray());
        }

        [Fact]
        public void NaturalSortingValuesUseTheDialectFunction()
        {
            // The NaturalSortingStringWrapper value makes the comparison go through the dialect's
            // natural sorting function.
            var criteria = new FilterCriteria(new BinaryOperator("Name", new NaturalSortingStringWrapper("A10"), BinaryOperatorType.Less));

            Assert.Equal(" AND (natural_compare(o.Name, :fcp_6731)<0)", Query(criteria));
            Assert.All(BoundParameters(criteria), p => Assert.Equal("A10", p.Value));
        }

        [Fact]
        public void StoredFilterTextGivesTheSameQuery()
        {
            // The filter is built in code; its ToString text, parsed back, must yield the same
            // HQL, dates and In lists included.
            CriteriaOperator filter = CriteriaOperator.And(
                new InOperator("Status", new[] { 1, 2 }),
                new BinaryOperator("Created", new DateTime(2021, 5, 1), BinaryOperatorType.Less));

            string stored = filter.ToString();

            Assert.Equal(Query(new FilterCriteria(filter)), Query(new FilterCriteria(CriteriaOperator.Parse(stored))));
        }

        [Fact]
        public void UnknownPropertyIsRejected()
        {
            // A property that FilterItem lacks fails while the query is built, not later when it
            // runs.
            Assert.Throws<FilterPropertyNotFoundException>(() => Query(new FilterCriteria(CriteriaOperator.Parse("[Missing] = 1"))));
        }

        [Fact]
        public void NoFilterGivesNoCondition()
        {
            // An empty filter text gives no condition and binds nothing.
            var criteria = new FilterCriteria(CriteriaOperator.Parse(""));

            Assert.Equal("", Query(criteria));
            Assert.Empty(BoundParameters(criteria));
        }
    }
}
