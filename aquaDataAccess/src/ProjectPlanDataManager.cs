/*
 * Static NHibernate data-access helpers for project plans, their activities and synchronization
 * queue items, all run on the session returned by NHibernateHelper.GetCurrentSession. Nothing here
 * opens or commits a transaction, so saves and deletes become part of whatever unit of work the
 * caller owns. The plan list and count queries leave out plans in the recycle bin and share one
 * set of folder rules. SaveProjectPlanActivities reads the Id of the plan it is given, so
 * SaveProjectPlan has to run first for a new plan. It then checks the activity list, deletes
 * stored activities missing from it and merges the rest in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using NHibernate;
using NHibernate.Criterion;

using aqua.Dto;
using aqua.Dto.Tree;
using aqua.Dto.Relations;
using aqua.Dto.ProjectPlan;
using aqua.Dto.ProjectPlan.Synchronization;
using aqua.Exceptions;
using aqua.Utils;
using aqua.DataAccess.Util;


namespace aqua.DataAccess
{
    /// <summary>
    /// Non-transactional
    /// </summary>
    public class ProjectPlanDataManager
    {
        /// <summary>
        /// Written to only when a predecessor index fails validation, just before the exception is
        /// thrown.
        /// </summary>
        private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(ProjectPlanDataManager));

        /// <summary>
        /// The private constructor blocks instances, because every member is static.
        /// </summary>
        private ProjectPlanDataManager()
        {
        }

        /// <summary>
        /// Returns the project's plans that are not in the recycle bin, ordered by Id, and a null
        /// status array means no status filter. Non-recursive mode matches the folder exactly.
        /// Recursive mode with folder 0 adds no folder restriction, so every plan of the project is
        /// returned. Recursive mode with any other folder uses FolderParentView. For example, with
        /// rows (parent 5, folder 7) and (parent 5, folder 9), folder 5 matches plans in folders 5,
        /// 7 and 9.
        /// </summary>
        public static IList<ProjectPlan> GetProjectPlansInFolder(int _projectId, int _projectFolderId, bool _recursive, ProjectPlanStatus[] _allowedPPlanStatuses = null)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            ICriteria criteria = session.CreateCriteria(typeof(ProjectPlan))
                .Add(Restrictions.Eq("Project.Id", _projectId))
                .Add(Restrictions.Eq("InRecycleBin", false))
                .AddOrder(Order.Asc("Id"));
            if (_allowedPPlanStatuses != null)
            {
                criteria.Add(Restrictions.In("Status", _allowedPPlanStatuses));
            }

            if (_recursive)
            {
                if (_projectFolderId != 0)
                {
                    // recursively is implemented by using an IN query that translates to an EXISTS query in SQL
                    DetachedCriteria subcriteria = DetachedCriteria.For<FolderParentView>()
                        .Add(Restrictions.Eq("ParentFolderId", _projectFolderId))
                        .SetProjection(Projections.Property("FolderId"));
                    // The equality branch keeps plans placed directly in the folder. The subquery
                    // only returns the folder itself if the view holds a row pairing it with
                    // itself.
                    criteria
                        .Add(Restrictions.Or(
                            Subqueries.PropertyIn("ProjectFolderId", subcriteria),
                            Restrictions.Eq("ProjectFolderId", _projectFolderId)
                        ));
                }
            }
            else
            {
                criteria.Add(Restrictions.Eq("ProjectFolderId", _projectFolderId));
            }
            IList<ProjectPlan> retVal = criteria.List<ProjectPlan>();
            return retVal;
        }

        /// <summary>
        /// The project ids are handed to InClauseHelper.RetrieveWithInClause together with a
        /// delegate that builds one criteria query for each partial id list the helper passes in.
        /// Ordering by Id holds within each of those queries.
        /// </summary>
        public static IList<ProjectPlan> GetProjectPlansInProjects(int[] _projectIds, ProjectPlanStatus[] _allowedPPlanStatuses)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            return InClauseHelper.RetrieveWithInClause(_projectIds, delegate(IList<int> partialIds)
            {
                ICriteria criteria = session.CreateCriteria(typeof(ProjectPlan))
                    .Add(Restrictions.Eq("InRecycleBin", false))
                    .AddOrder(Order.Asc("Id"));
                // When the helper passes null, the query has no project restriction and covers
                // plans of every project.
                if (partialIds != null)
                {
                    criteria.Add(Restrictions.In("Project.Id", partialIds.ToArray()));
                }
                if (_allowedPPlanStatuses != null)
                {
                    criteria.Add(Restrictions.In("Status", _allowedPPlanStatuses));
                }
                return criteria.List<ProjectPlan>();
            });
        }


        /// <summary>
        /// Counts with the same folder rules as GetProjectPlansInFolder. As in that method, plans
        /// placed directly in the folder are matched separately from the recursive subquery.
        /// </summary>
        public static int GetProjectPlansCountInFolder(int _projectId, int _projectFolderId, bool _recursive)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            var query = new StringBuilder();
            query.AppendFormat(" select count(*) ");
            query.AppendFormat(" from ProjectPlan projectPlan where projectPlan.Project.Id=:projectId and projectPlan.InRecycleBin=:inRecycleBin");

            // Tracks whether the HQL text contains :folderId, so the parameter is bound only when
            // the query actually uses it. Recursive mode on folder 0 counts the whole project and
            // leaves it out.
            bool usesFolderId = true;
            if (_recursive)
            {
                if (_projectFolderId != 0)
                {
                    // :folderId appears twice here but is bound once, and both occurrences take
                    // that value.
                    query.AppendFormat(" AND (projectPlan.ProjectFolderId in (select folderParentView.FolderId from FolderParentView folderParentView where folderParentView.ParentFolderId = :folderId) or projectPlan.ProjectFolderId = :folderId) ");
                }
                else
                {
                    usesFolderId = false;
                }
            }
            else
            {
                query.AppendFormat(" and projectPlan.ProjectFolderId=:folderId");
            }

            IQuery iquery = session.CreateQuery(query.ToString());
            iquery.SetInt32("projectId", _projectId);
            if (usesFolderId)
            {
                iquery.SetInt32("folderId", _projectFolderId);
            }
            // Bound to false so the count agrees with what GetProjectPlansInFolder would list.
            iquery.SetBoolean("inRecycleBin", false);

            var ilist = iquery.List();
            // The single count(*) row is converted through its string form, so this works whether
            // the provider returns a 32-bit or a 64-bit number. int.Parse throws if the count
            // exceeds int.MaxValue.
            int retVal = int.Parse(ilist[0].ToString());
            return retVal;
        }


        /// <summary>
        /// UniqueResult returns null when no row matches, and that case becomes
        /// ObjectNotFoundException. Unlike the list methods, this lookup does not filter out plans
        /// in the recycle bin.
        /// </summary>
        public static ProjectPlan GetProjectPlan(int _projectPlanId)
        {
            ProjectPlan projectPlan = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ProjectPlan))
                .Add(Restrictions.Eq("Id", _projectPlanId))
                .UniqueResult<ProjectPlan>();
            if (null == projectPlan)
            {
                throw new aqua.Exceptions.ObjectNotFoundException();
            }
            return projectPlan;
        }


        /// <summary>
        /// Ordered by Sorting, which SaveProjectPlanActivities sets to each activity's list
        /// position, so the saved order comes back. Resource and BaseObject are loaded in the same
        /// query.
        /// </summary>
        public static IList<ProjectPlanActivity> GetProjectPlanActivities(int _projectPlanId)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ProjectPlanActivity))
                .Add(Restrictions.Eq("ProjectPlan.Id", _projectPlanId))
                .AddOrder(Order.Asc("Sorting"))
                .Fetch(SelectMode.Fetch, "Resource")
                .Fetch(SelectMode.Fetch, "BaseObject")
                .List<ProjectPlanActivity>();
        }


        /// <summary>
        /// Returns the Id the entity holds after SaveOrUpdate, which is the value to pass along as
        /// the saved plan for activity saving.
        /// </summary>
        public static int SaveProjectPlan(ProjectPlan _projectPlan)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            session.SaveOrUpdate(_projectPlan);
            return _projectPlan.Id;
        }


        /// <summary>
        /// Every check runs before any delete or merge, so a rejected list throws while the session
        /// is still unchanged. The plan must already carry its Id, because stored activities are
        /// looked up by it.
        /// </summary>
        public static void SaveProjectPlanActivities(ProjectPlan _savedProjectPlan, IList<ProjectPlanActivity> _projectPlanActivities)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            //first check correctness of the data which is to be saved 
            int lastItemIndentation = -1;
            // Each activity may be at most one level deeper than the one before it, and the first
            // must be at level 0 or below because the start value is -1. For example, levels
            // 0,1,2,1 pass, while 0,2 throws with "Indentation=2 whilst previous was 0".
            foreach (ProjectPlanActivity pact in _projectPlanActivities)
            {
                if (pact.Indentation > (lastItemIndentation + 1))
                {
                    throw new ProjectPlanDefectiveException(string.Format("Project plan '{0}' (Id:{1}) became invalid. Activity '{2}' (Id:{3}) has Indentation={4} whilst previous was {5}", _savedProjectPlan.Name, _savedProjectPlan.Id, pact.Name, pact.Id, pact.Indentation, lastItemIndentation), _savedProjectPlan.Id);
                }
                lastItemIndentation = pact.Indentation;
            }
            //check predessors validity
            var Ids = new List<int>();
            // Activities with Id 0 have not been stored yet. Only the non-zero Ids mark stored
            // activities to keep.
            foreach (ProjectPlanActivity pact in _projectPlanActivities)
            {
                if (pact.Id != 0)
                {
                    Ids.Add(pact.Id);
                }
            }
            foreach (ProjectPlanActivity projectPlanActivity in _projectPlanActivities)
            {
                if (projectPlanActivity.Predecessors == null)
                {
                    continue;
                }
                foreach (ProjectPlanActivityPredecessor predecessor in projectPlanActivity.Predecessors)
                {
                    // A predecessor index is a position in this list, so it is valid from 0 to
                    // Count-1. With 4 activities, index 4 or -1 is rejected.
                    if ((predecessor.PredecessorIndex < 0) || (predecessor.PredecessorIndex > _projectPlanActivities.Count - 1))
                    {
                        string msg = string.Format("Cannot save project plan activity {0}({1}) because it has dependency on other activity with index {2} and the index is invalid (count of all activities in the plan is: {3})", projectPlanActivity.Id, projectPlanActivity.Name, predecessor.PredecessorIndex, _projectPlanActivities.Count);
                        _Log.Error(msg);
                        throw new Exception(msg);
                    }
                }
            }
            
            // Loads the plan's stored activities whose Id is not in the incoming list. These are
            // deleted, so any activity left out of the list is removed from the plan.
            IList<ProjectPlanActivity> alreadySavedActivities = session.CreateCriteria(typeof(ProjectPlanActivity))
                .Add(Restrictions.Eq("ProjectPlan.Id", _savedProjectPlan.Id))
                .Add(Restrictions.Not(SafeInClauseWrapper.PrepareSafeInCluase("Id", Ids)))
                .List<ProjectPlanActivity>();
            foreach (ProjectPlanActivity projectPlanActivity in alreadySavedActivities)
            {
                session.Delete(projectPlanActivity);
            }
            int index = 0;

            foreach (ProjectPlanActivity projectPlanActivity in _projectPlanActivities)
            {
                projectPlanActivity.ProjectPlan = _savedProjectPlan;
                // Sorting becomes the zero-based list position, and GetProjectPlanActivities
                // orders by this value.
                projectPlanActivity.Sorting = index++;

                if (projectPlanActivity.BaseObject != null)
                {
                    aquaThinBaseObject tbo = BaseObjectDataManager.GetThinBaseObject(projectPlanActivity.BaseObject.Id);
                    // Only activities that have no child activities in the list take the linked
                    // object's status and full name into their SynchronizationInfo. Parent rows
                    // keep their own values.
                    if (!ProjectPlan.HasActivityChildren(_projectPlanActivities, projectPlanActivity))
                    {
                        projectPlanActivity.SynchronizationInfo.SynchronizeOnItemChange(tbo.Status, tbo.FullName, projectPlanActivity);
                    }
                }
                
                // The return value of Merge is discarded, so the objects in the list stay
                // detached, and the session tracks its own persistent copies.
                session.Merge(projectPlanActivity);
            }

        }


        /// <summary>
        /// Because this is a params array, calling it with no statuses passes an empty array, not
        /// null. The null branch is skipped only when null is passed explicitly.
        /// </summary>
        public static IList<ProjectPlanActivity> GetRelevantProjectPlanActivitiesForUser(int _userId, params ProjectPlanStatus[] _allowedPPlanStatuses)
        {
            ICriteria criteria = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ProjectPlanActivity))
                .Add(Restrictions.Eq("Resource.Id", _userId))
                .CreateCriteria("ProjectPlan")
                .Add(Restrictions.Eq("InRecycleBin", false));
            if (_allowedPPlanStatuses != null)
            {
                criteria.Add(Restrictions.In("Status", _allowedPPlanStatuses));
            }

            IList<ProjectPlanActivity> projectPlanActivities = criteria.List<ProjectPlanActivity>();

            foreach (ProjectPlanActivity projectPlanActivity in projectPlanActivities)
            {
                // Forces each plan proxy to load now, so the ProjectPlan of every returned
                // activity can be read later without a lazy load.
                NHibernateUtil.Initialize(projectPlanActivity.ProjectPlan);
            }

            return projectPlanActivities;
        }

        public static ProjectPlanActivity GetActivity(int _id)
        {
            // Get returns null when no activity has this Id.
            return NHibernateHelper.GetCurrentSession().Get<ProjectPlanActivity>(_id);
        }

        /// <summary>
        /// Same lookup as GetActivity, but Resource and BaseObject are joined in and loaded in one
        /// query. It returns null when nothing matches.
        /// </summary>
        public static ProjectPlanActivity GetActivityMoreEager(int _id)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ProjectPlanActivity))
                .Add(Restrictions.Eq("Id", _id))
                .Fetch(SelectMode.Fetch, "Resource")
                .Fetch(SelectMode.Fetch, "BaseObject")
                .UniqueResult<ProjectPlanActivity>();
        }



        public static void SaveSynchronizationQueueItem(ProjectPlanSynchronizationQueueItem _item)
        {
            NHibernateHelper.GetCurrentSession().SaveOrUpdate(_item);
        }


        public static IList<ProjectPlanSynchronizationQueueItem> FetchSynchronizationQueueItems()
        {
            // Returns items whose ValidFrom is at or before the local DateTime.Now, oldest Id
            // first. Nothing is removed from the queue here.
            return NHibernateHelper.GetCurrentSession().CreateCriteria<ProjectPlanSynchronizationQueueItem>()
                .Add(Restrictions.Le("ValidFrom", DateTime.Now))
                .AddOrder(Order.Asc("Id"))
                .List<ProjectPlanSynchronizationQueueItem>();
        }



        /// <summary>
        /// Activities linked to the base object across all plans, with no recycle-bin filter on
        /// their plans.
        /// </summary>
        public static IList<ProjectPlanActivity> GetActivitiesForBaseObject(int _baseObjectId) {
            return NHibernateHelper.GetCurrentSession().CreateCriteria<ProjectPlanActivity>()
                .Add(Restrictions.Eq("BaseObject.Id", _baseObjectId))
                .List<ProjectPlanActivity>();
        }

        /// <summary>
        /// Same as the overload above, but narrowed to one project plan.
        /// </summary>
        public static IList<ProjectPlanActivity> GetActivitiesForBaseObject(int _baseObjectId, int _projectPlanId)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria<ProjectPlanActivity>()
                .Add(Restrictions.Eq("BaseObject.Id", _baseObjectId))
                .Add(Restrictions.Eq("ProjectPlan.Id",_projectPlanId))
                .List<ProjectPlanActivity>();
        }

    }
}
