/*
 * Reads sprint data through the session returned by NHibernateHelper.GetCurrentSession. It answers
 * name-clash checks for active sprints, loads a single sprint or the sprints of many projects,
 * lists a sprint's items and counts them per object type, and collects the simple history of the
 * items in a sprint. Each static method builds its own Criteria or QueryOver query on that
 * session. The one interface member implemented here, GetSimpleHistoryItemsForSprint, forwards to
 * the static method of the same name.
 */
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.DataAccess.Util;
using aqua.LazyLoadSupport;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using System;
using System.Collections.Generic;
using System.Linq;
using DtoLib = aqua.Dto;

namespace aqua.DataAccess
{
  public class AgileDataManager : IAgileDataManager
  {
    /// <summary>
    /// Returns true when the project already has another active sprint with this name. Passing the
    /// id of the sprint being edited as _idToIgnore keeps that sprint from matching itself.
    /// </summary>
    public static Boolean CheckActiveSprintInProjectByName(int _projectId, string _sprintName, int _idToIgnore)
    {            
      ICriteria criteria = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(Sprint)).Add(Restrictions.Eq("ProjectId", _projectId)).Add(Restrictions.Eq("Name", _sprintName)).Add(Restrictions.Eq("Active", true)).Add(Restrictions.Not(Restrictions.Eq("Id", _idToIgnore)));
      return new List<Sprint>(criteria.List<Sprint>()).Count > 0;
    }

    public static Sprint GetSprintById(int _sprintId)
    {
      ISession session = NHibernateHelper.GetCurrentSession();
      Sprint sprint = session.Get<Sprint>(_sprintId);
      // Get returns null when no row exists, and that null is passed straight back. A result that
      // is an ILazyLoadProxy is replaced by whatever NHibernateHelper.EvictAndReGet returns for
      // the same id.
      if (sprint != null && sprint is ILazyLoadProxy)
        sprint = NHibernateHelper.EvictAndReGet<Sprint>(session, sprint, _sprintId);
      return sprint;
    }

    public static IDictionary<int, IList<Sprint>> GetSprintsForMultipleProjects(IList<int> _projectIds, bool _includeDeleted)
    {
      ISession session = NHibernateHelper.GetCurrentSession();
            // RetrieveWithInClause hands the lambda partial lists of the project ids and collects
            // the sprints that each call returns into one list.
            IList<Sprint> result = InClauseHelper.RetrieveWithInClause<int, Sprint>(_projectIds, (IList<int> partialIds) =>
      {
        var queryOver = session.QueryOver<Sprint>().WhereRestrictionOn(s => s.ProjectId).IsIn(partialIds.ToArray());
        if (!_includeDeleted)
          queryOver.Where(s => s.InRecycleBin == false);

        return queryOver.List<Sprint>();
      });
      
      // Projects without sprints get no key. For example, sprints of projects 3, 3 and 7 give {3:
      // two sprints, 7: one sprint}.
      return result.GroupBy(e => { return e.ProjectId; }).ToDictionary(g => g.Key, g => (IList<Sprint>)g.ToList());
    }

    public static IList<SprintItemData> GetItemsInSprint(int _sprintId)
    {
      // Only items outside the recycle bin whose Sprint association has this id are returned, and
      // each is wrapped in a SprintItemData.
      ICriteria criteria = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(DtoLib.aquaThinBaseObject)).Add(Restrictions.Eq("InRecycleBin", false)).CreateCriteria("Sprint").Add(Restrictions.Eq("Id", _sprintId));
      return new List<DtoLib.aquaThinBaseObject>(criteria.List<DtoLib.aquaThinBaseObject>()).ConvertAll(thinBO => { return new SprintItemData(thinBO); });
    }

    public static SprintStatistic GetItemStatisticInSprint(int _sprintId)
    {
      ISession session = NHibernateHelper.GetCurrentSession();

      // workaround to get rid of generic proxy type string alias in query result set
      SprintItemTypeStatistic sprintItemTypeStatisticDummy = null; 

      // Groups the sprint's non-recycled items by ObjectType and counts each group. The null dummy
      // only names the aliases Type and Count, which AliasToBean uses to fill
      // SprintItemTypeStatistic.
      var queryOver = session.QueryOver<DtoLib.aquaThinBaseObject>()
                             .Where(s => s.InRecycleBin == false)
                             .Where(atbo => atbo.Sprint.Id == _sprintId)
                             .SelectList(list => list.SelectGroup(gr => gr.ObjectType).WithAlias(() => sprintItemTypeStatisticDummy.Type)
                                                     .SelectCount(gr => gr.ObjectType).WithAlias(() => sprintItemTypeStatisticDummy.Count))
                             .TransformUsing(NHibernate.Transform.Transformers.AliasToBean<SprintItemTypeStatistic>());
                                     
      return new SprintStatistic
      {
        ItemTypesStatistic = queryOver.List<SprintItemTypeStatistic>()
      };
    }

    public static IList<DtoLib.SimpleHistory.ItemSimpleHistory> GetSimpleHistoryItemsForSprint(Sprint _sprint)
    {
      ISession session = NHibernateHelper.GetCurrentSession();

      // Get all SimpleHistory member assigned to Sprint
      ICriteria historyCriteria = session.CreateCriteria(typeof(DtoLib.SimpleHistory.ItemSimpleHistory));
      historyCriteria.Add(Restrictions.Eq("SprintId", _sprint.Id));
      historyCriteria.AddOrder(Order.Asc("CreationDate"));
      historyCriteria.AddOrder(Order.Asc("Id"));
      List<DtoLib.SimpleHistory.ItemSimpleHistory> historyList = new List<DtoLib.SimpleHistory.ItemSimpleHistory>(historyCriteria.List<DtoLib.SimpleHistory.ItemSimpleHistory>());

      // Get the Items which are member of this status change members
      var objectIds = historyList.Select(elem => { return elem.ItemId; }).Distinct();
      // The second query only runs when the sprint has both a start and an end date.
      if (_sprint.Start != null && _sprint.End != null)
      {
        // Get all SimpleHistory member which are assigned to this items and to no other sprint
        ICriteria additionalHistoryCriteria = session.CreateCriteria(typeof(DtoLib.SimpleHistory.ItemSimpleHistory));
        additionalHistoryCriteria.Add(SafeInClauseWrapper.PrepareSafeInCluase("ItemId", objectIds.ToList()));
        additionalHistoryCriteria.Add(Restrictions.Not(Restrictions.Eq("SprintId", _sprint.Id)));
        // Between includes both bounds and the upper bound is midnight after the End day. A sprint
        // ending at 15:00 therefore still covers everything created later on that day.
        additionalHistoryCriteria.Add(Restrictions.Between("CreationDate", ((DateTime)_sprint.Start).Date, ((DateTime)_sprint.End).AddDays(1).Date));
        additionalHistoryCriteria.AddOrder(Order.Asc("CreationDate"));
        additionalHistoryCriteria.AddOrder(Order.Asc("Id"));
        IList<DtoLib.SimpleHistory.ItemSimpleHistory> additionalHistoryList = additionalHistoryCriteria.List<DtoLib.SimpleHistory.ItemSimpleHistory>();
        if (additionalHistoryList.Count() > 0)
        {
          historyList.AddRange(additionalHistoryList);
          // The merged list is re-sorted by CreationDate alone. List.Sort is not stable, so
          // entries with equal CreationDate may not keep the Id order of the queries.
          historyList.Sort(delegate (DtoLib.SimpleHistory.ItemSimpleHistory elem1, DtoLib.SimpleHistory.ItemSimpleHistory elem2)
          {
            return DateTime.Compare(elem1.CreationDate, elem2.CreationDate);
          });
        }
      }

      return historyList;
    }

    /// <summary>
    /// Explicit implementation that lets callers holding an IAgileDataManager reach the static
    /// method.
    /// </summary>
    IList<DtoLib.SimpleHistory.ItemSimpleHistory> IAgileDataManager.GetSimpleHistoryItemsForSprint(Sprint sprint)
    {
      return GetSimpleHistoryItemsForSprint(sprint);
    }
  }

}
