/*
 * Builds and runs HQL queries over TestJobExecutionHeader rows: one gives the size of the filtered
 * set, the other gives one sorted page of it, and a static query gives status counts per test
 * scenario execution. The constructor fixes filter, sort and paging once. GetCount and GetItems
 * each rebuild the left joins, pass them to GenerateWhereClause, bind parameters from the same
 * stored criteria and log the query time to the QueryPerformance logger. GetItems also joins
 * User-typed sort columns, and its order by clause must be built from that same join dictionary,
 * since it looks up their aliases there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using aqua.Dto;
using aqua.Dto.TestScenarios;
using aqua.Dto.RightsManagement;
using NHibernate;
using NHibernate.Linq;
using aqua.DataFetch;
using aqua.DataAccess.Filtering;
using aqua.Glossary;
using aqua.Utils.Touples;
using Relation = aqua.Utils.Touples.Trio<string, string, System.ValueTuple<string, string>>;
using aqua.Utils;

namespace aqua.DataAccess.DataFetch
{
  public partial class TestJobExecutionDataFetchManager
  {

    private readonly IList<ObjectTypeDataFetchProjectInfo> _ProjectInfos;
    private readonly string _Filter;
    private readonly IList<DataFetchSortInfo> _Sort;
    private readonly int? _FirstResult;
    private readonly int? _MaxResults;

    /// <summary>
    /// Both GetCount and GetItems bind these to their query when set, so the count and the page see
    /// the same filter values.
    /// </summary>
    private FilterCriteria _FilterCriteria;
    private IList<Pair<string, object>> _AdditionalFilterParameterValues;

    public TestJobExecutionDataFetchManager(int _userId, IList<ObjectTypeDataFetchProjectInfo> _projectInfos, bool _includeArchived,
                                              string _filter, IList<DataFetchSortInfo> _sort,
                                              int? _firstResult, int? _maxResults)
    {
      _ProjectInfos = _projectInfos;
      _Filter = _filter;
      // The caller's sort list is copied, so the Id entry appended below never changes it; null
      // becomes an empty list.
      _Sort = _sort == null ? new List<DataFetchSortInfo>() : new List<DataFetchSortInfo>(_sort);
      _FirstResult = _firstResult;
      _MaxResults = _maxResults;

      // Id is added as a last sort key so rows with equal values get a fixed order across pages;
      // its direction follows the last column, so [Name desc] becomes [Name desc, Id desc], and an
      // empty list gives [Id asc].
      _Sort.Add(new DataFetchSortInfo { Ascending = _Sort.Count == 0 ? true : _Sort.Last().Ascending, PropertyTitle = GlobalValues.IdFieldName });
    }

    public int GetCount(ISession _session)
    {
      // The count has no order by, so the User joins for sort columns are left out.
      var outerJoins = GenerateOuterJoins(includeSorting: false);

      StringBuilder hql = new();
      hql.Append(" select count(*) ");
      hql.Append(" from TestJobExecutionHeader tje ");
      foreach (var join in outerJoins.Values)
      {
        // These are plain joins without fetch, because the query returns a number, not entities;
        // the aliases only serve the where clause.
        hql.AppendFormat(" left join tje.{0} as {1} ", join.BOPropertyName, join.GeneratedName);
      }

      string whereClause = GenerateWhereClause(outerJoins);
      hql.AppendFormat(" where {0} ", whereClause);

      var query = _session.CreateQuery(hql.ToString());
      if (_FilterCriteria != null)
      {
        _FilterCriteria.SetParameters(query);
      }
      if (_AdditionalFilterParameterValues != null)
      {
        foreach (var param in _AdditionalFilterParameterValues)
        {
          BaseObjectDataFetchManager.SetParameterValue(query, param);
        }
      }

      var stopwatch = System.Diagnostics.Stopwatch.StartNew();
      var count = query.List();
      log4net.LogManager.GetLogger("QueryPerformance").DebugFormat("GetCount took {0} ms. Query: {1}", stopwatch.ElapsedMilliseconds, query.ToString());

      // count(*) yields one row; its value is turned into an int through its string form.
      return int.Parse(count[0].ToString());
    }

    public IList<TestJobExecutionHeader> GetItems(ISession _session)
    {
      var outerJoins = GenerateOuterJoins(includeSorting: true);

      StringBuilder hql = new();
      hql.Append("select tje from TestJobExecutionHeader tje ");
      foreach (var join in outerJoins.Values)
      {
        // Only joins marked Fetch (HistoryTestCase here) load their entity along with each header;
        // the others only supply aliases.
        hql.Append(" left join " + (join.Fetch ? "fetch" : "") + " tje." + join.BOPropertyName + " as " + join.GeneratedName + " ");
      }
      string whereClause = GenerateWhereClause(outerJoins);
      hql.AppendFormat(" where {0} ", whereClause);
      // This must get the same dictionary as the joins above, since User sort columns are looked
      // up in it by title.
      var orderByClause = GenerateOrderByClause(outerJoins);
      if (!string.IsNullOrEmpty(orderByClause))
      {
        hql.AppendFormat(" order by {0} ", orderByClause);
      }
      var query = _session.CreateQuery(hql.ToString());
      if (_FilterCriteria != null)
      {
        _FilterCriteria.SetParameters(query);
      }
      if (_AdditionalFilterParameterValues != null)
      {
        foreach (var param in _AdditionalFilterParameterValues)
        {
          BaseObjectDataFetchManager.SetParameterValue(query, param);
        }
      }
      // Paging is applied only where a bound is given; with both null, every matching row is
      // returned.
      if (_FirstResult != null)
      {
        query.SetFirstResult(_FirstResult.Value);
      }
      if (_MaxResults != null)
      {
        query.SetMaxResults(_MaxResults.Value);
      }

      System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
      var list = query.List<TestJobExecutionHeader>();
      log4net.LogManager.GetLogger("QueryPerformance").DebugFormat("GetItems took {0} ms. Query: {1}", stopwatch.ElapsedMilliseconds, query.ToString());

      return list;
    }

    public static IDictionary<int, TestScenarioExecutionStatistics> GetTestScenarioExecutionStatistics(ISession session, ICollection<int> testScenarioExecutionIds)
    {
      // Headers whose scenario execution id is in the set are grouped per id; an id with no
      // headers gets no entry in the result.
      var query = from tje in session.Query<TestJobExecutionHeader>().Fetch(tje => tje.TestScenarioExecution)
                  where testScenarioExecutionIds.Contains(tje.TestScenarioExecution.Id)
                  group tje by tje.TestScenarioExecution.Id into grp
                  select new
                  {
                    Key = grp.Key,
                    Value = new TestScenarioExecutionStatistics
                    {
                      // The counts are by status name: TestJobExecutionStatus has NotRun, Failed and
                      // Passed, but no Incomplete, Blocked, Queued, InProgress, Aborted, Waiting or
                      // NotApplicable state, so those counts stay 0.
                      NotRun = grp.Count(tje => tje.Status == TestJobExecutionStatus.NotRun),
                      Failed = grp.Count(tje => tje.Status == TestJobExecutionStatus.Failed),
                      Pass = grp.Count(tje => tje.Status == TestJobExecutionStatus.Passed)
                    }
                  };
      return query.ToDictionary(k => k.Key, v => v.Value);
    }

    #region [---------- Quering ----------]

    private IDictionary<string, OuterJoinInfo> GenerateOuterJoins(bool includeSorting)
    {
      // Keyed by property name; the four fixed joins are always present, so every query can use
      // the aliases tje_tc, tje_htc, tje_ts and tje_tse.
      var outerjoins = new Dictionary<string, OuterJoinInfo>();

      var testCaseJoinInfo = new OuterJoinInfo()
      {
        OuterObjectName = "TestCase",
        BOPropertyName = "TestCase",
        GeneratedName = "tje_tc"
      };
      outerjoins.Add("TestCase", testCaseJoinInfo);

      var historyTestCaseJoinInfo = new OuterJoinInfo()
      {
        OuterObjectName = "HistoryTestCase",
        BOPropertyName = "HistoryTestCase",
        GeneratedName = "tje_htc",
        Fetch = true
      };
      outerjoins.Add("HistoryTestCase", historyTestCaseJoinInfo);

      var testScenarioJoinInfo = new OuterJoinInfo()
      {
        OuterObjectName = "TestScenario",
        BOPropertyName = "TestScenario",
        GeneratedName = "tje_ts"
      };
      outerjoins.Add("TestScenario", testScenarioJoinInfo);

      var testScenarioExecutionJoinInfo = new OuterJoinInfo()
      {
        OuterObjectName = "TestScenarioExecution",
        BOPropertyName = "TestScenarioExecution",
        GeneratedName = "tje_tse"
      };
      outerjoins.Add("TestScenarioExecution", testScenarioExecutionJoinInfo);

      // Each sort column of type User gets its own join, aliased as the title plus _user (a title
      // X gives X_user), which the order by clause then sorts by Surname.
      if (includeSorting && _Sort != null && _Sort.Count > 0)
      {
        foreach (var col in _Sort)
        {
          var propertyType = GetPropertyType(col.PropertyTitle);
          if (propertyType != null && propertyType == typeof(User))
          {
            var userCreatedJoinInfo = new OuterJoinInfo()
            {
              OuterObjectName = "User",
              BOPropertyName = col.PropertyTitle,
              GeneratedName = col.PropertyTitle + "_user"
            };
            outerjoins.Add(col.PropertyTitle, userCreatedJoinInfo);
          }
        }
      }

      return outerjoins;
    }

    private string GenerateOrderByClause(IDictionary<string, OuterJoinInfo> _outerJoins)
    {
      if (_Sort == null || _Sort.Count == 0)
        return "";

      StringBuilder orderBy = new();
      var addedPropertyTitles = new HashSet<string>();
      // A title with no matching property falls back to Id, and a title already added is skipped;
      // for example, [Foo asc, Id desc] with no Foo property yields only "tje.Id ASC".
      foreach (DataFetchSortInfo sortInfo in _Sort)
      {
        string propertyTitle = sortInfo.PropertyTitle;
        var propertyType = GetPropertyType(propertyTitle);
        if (propertyType == null)
        {
          propertyTitle = GlobalValues.IdFieldName;
          propertyType = GetPropertyType(propertyTitle);
        }

        if (!addedPropertyTitles.Contains(propertyTitle))
        {
          addedPropertyTitles.Add(propertyTitle);
          string order = sortInfo.Ascending ? "ASC" : "DESC";
          string sortableProperty = null;
          if (propertyType != null)
          {
            if (propertyType == typeof(User))
            {
              // This relies on GenerateOuterJoins(includeSorting: true) having added a join under
              // this title.
              OuterJoinInfo userJoinInfo = _outerJoins[propertyTitle];
              sortableProperty = $"{userJoinInfo.GeneratedName}.Surname";
            }
            else
              sortableProperty = $"tje.{propertyTitle}";
          }
          if (orderBy.Length > 0)
          {
            orderBy.Append(", ");
          }
          orderBy.AppendFormat("{0} {1}", sortableProperty, order);
        }
      }
      return orderBy.ToString();
    }

    private Type GetPropertyType(string propertyName)
    {
      Type type = typeof(TestJobExecutionHeader);
      // Only one level of nesting works: the name is split at the first dot, so Parent.Child looks
      // up Child on Parent's type, while A.B.C looks for a property named B.C and returns null.
      if (propertyName.Contains('.'))
      {
        var nestedProperties = propertyName.Split(new char[] { '.' }, 2);
        var nestedProperty = type.GetProperty(nestedProperties[0]);
        if (nestedProperty == null)
        {
          return null;
        }
        type = nestedProperty.PropertyType;
        propertyName = nestedProperties[1];
      }
      // Null for unknown names, which the order by code reads as "sort by Id".
      var property = type.GetProperty(propertyName);
      if (property == null)
      {
        return null;
      }
      return property.PropertyType;
    }
    #endregion

  }
}
