using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Notification;
using aqua.Dto.Tree;
using NHibernate.Criterion;
using NHibernate;
using aqua.Dto;
using aqua.DataAccess.Caching;
using aqua.Cache.Folders;
using aqua.Utils;

namespace aqua.DataAccess
{
	/// <summary>
	/// Summary description for NotificationDataManager.
	/// </summary>
	public class NotificationDataManager : INotificationDataManager
	{
		private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(NotificationDataManager));

		#region public IList<ObjectNotificationRule> GetRuleAssignmentsForObject(int _objectId, ItemNotificationScope _scope)
		/// <summary>
		/// Gets a flat list with all rule assignments for the specified object
		/// </summary>
		/// <param name="_objectId">the id of the specified object</param>
		/// <returns>All rule assignments for the specified object</returns>
		public static IList<ObjectNotificationRule> GetRuleAssignmentsForObject(int _objectId, ItemNotificationScope _scope)
		{
			return
				NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ObjectNotificationRule))
				.Add(Restrictions.Eq("ObjectId", _objectId))
				.Add(Restrictions.Eq("Scope", _scope))
				.List<ObjectNotificationRule>();
		}
		#endregion

		#region GetRuleAssignmentsForFolder()
		public static IList<FolderNotificationRule> GetRuleAssignmentsForFolder(int _projectId, int _folderId, FolderNotificationScope _scope)
		{
			return
				NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(FolderNotificationRule))
				.Add(Restrictions.Eq("FolderId", _folderId))
				.Add(Restrictions.Eq("ProjectId", _projectId))
				.Add(Restrictions.Eq("Scope", _scope))
				.Add(Restrictions.Not(Restrictions.Eq("OwnerUserId", 0)))
				.List<FolderNotificationRule>();
		}
		#endregion

		#region public IList<ObjectNotificationRule> GetObjectNotificationRules(int _objectId)
		/// <summary>
		/// gets the rules assigned to a given object in the given scope
		/// </summary>
		/// <param name="_objectId"></param>
		/// <returns></returns>
		public static IList<ObjectNotificationRule> GetObjectNotificationRules(int _objectId, ItemNotificationScope _scope)
		{
			return
				NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ObjectNotificationRule))
				.Add(Restrictions.Eq("ObjectId", _objectId))
				.Add(Restrictions.Eq("Scope", _scope))
				.List<ObjectNotificationRule>();
		}
		#endregion

		#region public static IList<ObjectNotificationRule> GetObjectNotificationRules(IList<int> _objectIds, ItemNotificationScope _scope)
		public static IList<ObjectNotificationRule> GetObjectNotificationRules(IList<int> _objectIds, ItemNotificationScope _scope)
		{
			return
				NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ObjectNotificationRule))
				.Add(Restrictions.In("ObjectId", new System.Collections.Generic.List<int>(_objectIds)))
				.Add(Restrictions.Eq("Scope", _scope))
				.List<ObjectNotificationRule>();
		}
		#endregion

		#region public ObjectNotificationRule GetObjectNotificationRule(int _objectId, int _userId)
		/// <summary>
		/// gets at the most one rule assigned to a given object
		/// </summary>
		/// <param name="_objectId"></param>
		/// <returns></returns>
		public static ObjectNotificationRule GetObjectNotificationRule(int _objectId, int _userId, ItemNotificationScope _scope)
		{
			// UniqueResult throws if more than one rule matches, so there must be at most one rule
			// per object, user and scope. It returns null when there is none.
			return
				NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ObjectNotificationRule))
				.Add(Restrictions.Eq("ObjectId", _objectId))
				.Add(Restrictions.Eq("OwnerUserId", _userId))
				.Add(Restrictions.Eq("Scope", _scope))
				.UniqueResult<ObjectNotificationRule>();				
		}
		#endregion

		/// <summary>
		/// Gets folder rules that are in the downtree of the supplied folder, that is, given the supplied
		/// folder, this query will also search for rules in the the folder object itself.
		/// </summary>
		/// <param name="_projectId"></param>
		/// <param name="_folderId"></param>
		/// <param name="_userId"></param>
		/// <param name="_scope"></param>
		/// <returns></returns>
		#region public static IList<FolderNotificationRule> GetFolderNotificationRulesInSubtree(int _projectId, int _folderId, int _userId, FolderNotificationScope _scope)
		public static IList<FolderNotificationRule> GetFolderNotificationRulesInSubtree(int _projectId, int _folderId, int _userId, FolderNotificationScope _scope)
		{
			ISession session = NHibernateHelper.GetCurrentSession();

			// Folder 0 stands for the whole project, so every rule of this user in the project and
			// scope is part of its subtree.
			if (_folderId == 0)
			{
				return
					session.CreateCriteria(typeof(FolderNotificationRule))
					.Add(Restrictions.Eq("ProjectId", _projectId))
					.Add(Restrictions.Eq("OwnerUserId", _userId))
					.Add(Restrictions.Eq("Scope", _scope))
					.List<FolderNotificationRule>();
			}
			else
			{
				// Uses FolderParentView to select every folder that has _folderId as a parent. The
				// Or below also adds the folder itself, which the view does not cover.
				DetachedCriteria dc = DetachedCriteria.For<FolderParentView>();
				dc.Add(Restrictions.Eq("ParentFolderId", _folderId)).SetProjection(Property.ForName("FolderId"));

				return
					session.CreateCriteria(typeof(FolderNotificationRule))
					.Add(Restrictions.Eq("ProjectId", _projectId))
					.Add(Restrictions.Eq("OwnerUserId", _userId))
					.Add(Restrictions.Eq("Scope", _scope))
					.Add(Restrictions.Or(Subqueries.PropertyIn("FolderId", dc), Restrictions.Eq("FolderId", _folderId)))
					.List<FolderNotificationRule>();
			}
		}
		#endregion

		#region public static IList<FolderNotificationRule> GetFolderNotificationRulesInUptree(int _projectId, int _folderId, FolderNotificationScope _scope)
		public static IList<FolderNotificationRule> GetFolderNotificationRulesInUptree(int _projectId, int _folderId, FolderNotificationScope _scope, int? _ownerUserId)
		{
			ISession session = NHibernateHelper.GetCurrentSession();

			// Folder 0 has no ancestors, so only rules placed directly on the root are returned
			// and the project tree cache is not consulted.
			if (_folderId == 0)
			{
				return
					session.CreateCriteria(typeof(FolderNotificationRule))
					.Add(Restrictions.Eq("ProjectId", _projectId))
					.Add(Restrictions.Eq("FolderId", 0))
					.Add(Restrictions.Eq("Scope", _scope))
					.Add(_ownerUserId.HasValue ? (ICriterion)Restrictions.Eq("OwnerUserId", _ownerUserId) : (ICriterion)Restrictions.Not(Restrictions.Eq("OwnerUserId", 0)))
					.List<FolderNotificationRule>();
			}
			else
			{
				using (StopwatchBlock sw = new StopwatchBlock(_Log, "GetFolderNotificationRulesInUptree: query"))
				{
					CachedProjectTree tree = ProjectTreeCache.Instance.GetCachedProjectTree(_projectId);
					// Union also removes duplicates. The list holds every ancestor plus the folder
					// itself and the root 0, so a root-level rule is matched even if
					// GetParentFolders does not return 0.
					List<int> uptreeFolders = new List<int>(System.Linq.Enumerable.Union(tree.GetParentFolders(_folderId), new int[] {_folderId, 0}));

					return
						session.CreateCriteria(typeof(FolderNotificationRule))
						.Add(Restrictions.Eq("ProjectId", _projectId))
						.Add(_ownerUserId.HasValue ? (ICriterion)Restrictions.Eq("OwnerUserId", _ownerUserId) : (ICriterion)Restrictions.Not(Restrictions.Eq("OwnerUserId", 0)))
						.Add(Restrictions.Eq("Scope", _scope))
						.Add(Restrictions.In("FolderId", uptreeFolders))
						.List<FolderNotificationRule>();
				}
			}
		}
		#endregion

		#region public static IList<FolderNotificationRule> GetFolderNotificationRules(int _folderId, int _userId)
		/// <summary>
		/// gets a list of notification rules assigned to the folder for _userId
		/// </summary>
		/// <param name="_folderId"></param>
		/// <param name="_userId"></param>
		/// <returns></returns>
		public static IList<FolderNotificationRule> GetFolderNotificationRules(int _projectId, int _folderId, int _userId, FolderNotificationScope _scope)
		{
			return
				NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(FolderNotificationRule))
				.Add(Restrictions.Eq("FolderId", _folderId))
				.Add(Restrictions.Eq("ProjectId", _projectId))
				.Add(Restrictions.Eq("OwnerUserId", _userId))
				.Add(Restrictions.Eq("Scope", _scope))
				.List<FolderNotificationRule>();
		}
		#endregion

		#region public static void RemoveObjectNotificationRulesInProject(int _projectId, int _userId)
		public static void RemoveObjectNotificationRulesInProject(int _projectId, int _userId, ItemNotificationScope _scope)
		{
			ISession session = NHibernateHelper.GetCurrentSession();

			IList<ObjectNotificationRule> objectRules =
				session.CreateCriteria(typeof(ObjectNotificationRule))
				.Add(Restrictions.Eq("ProjectId", _projectId))
				.Add(Restrictions.Eq("OwnerUserId", _userId))
				.Add(Restrictions.Eq("Scope", _scope))
				.List<ObjectNotificationRule>();

			// Each rule is loaded and then deleted one at a time through the session. The deletes
			// are flushed with the session, not when this method returns.
			foreach (ObjectNotificationRule objectRule in objectRules)
			{
				session.Delete(objectRule);
			}
		}
		#endregion

		#region public static void RemoveObjectNotificationRules(int _objectId, ItemNotificationScope _scope)
		public static void RemoveObjectNotificationRules(int _objectId, ItemNotificationScope _scope)
		{
			ISession session = NHibernateHelper.GetCurrentSession();

			IList<ObjectNotificationRule> objectRules =
				session.CreateCriteria(typeof(ObjectNotificationRule))
				.Add(Restrictions.Eq("ObjectId", _objectId))
				.Add(Restrictions.Eq("Scope", _scope))
				.List<ObjectNotificationRule>();

			foreach (ObjectNotificationRule objectRule in objectRules)
			{
				session.Delete(objectRule);
			}
		}
		#endregion

		#region public static void SaveNotifications(IList<Notification> _notifications)
		/// <param name="_notifications"></param>
		public static void SaveNotifications(IList<Notification> _notifications)
		{
			// A null list is ignored. An empty list saves nothing.
			if (_notifications != null)
			{
				foreach (Notification notification in _notifications)
				{
					NHibernateHelper.GetCurrentSession().SaveOrUpdate(notification);
				}
			}
		}
		#endregion

		#region public static IList<Notification> GetWaitingNotifications(int maxResults)
		public static IList<Notification> GetWaitingNotifications(int maxResults)
		{
			// Only notifications whose ValidFrom has already passed are returned, compared against
			// local time. They come oldest id first, with at most maxResults rows.
			return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(Notification))
				.Add(Restrictions.Le("ValidFrom", DateTime.Now))
				.AddOrder(Order.Asc("Id"))
				.SetMaxResults(maxResults)
				.List<Notification>();
		}
		#endregion

		#region public static NotificationTemplate GetNotificationTemplate(int _projectId, NotificationEventTypes _notificationEventType)
		/// <summary>
		/// Gets the one notification template in a project given its event type
		/// </summary>
		/// <param name="_projectId">the id of the project</param>
		/// <param name="_notificationEventType">The event type in question</param>
		/// <returns>a notification template, null if it does not exist in the project</returns>
		public static NotificationTemplate GetNotificationTemplate(int _projectId, NotificationEventTypes _notificationEventType)
		{
			IQuery nativeQuery = NHibernateHelper.GetCurrentSession().GetNamedQuery("GetNotificationTemplateByProjectIdAndEventType");

			nativeQuery.SetInt32("eventType", (int)_notificationEventType);
			nativeQuery.SetInt32("projectId", _projectId);

			// Throws if the named query yields more than one template for the project and event
			// type.
			return nativeQuery.UniqueResult<NotificationTemplate>();
		}
		#endregion

		#region public static FolderNotificationRule GetFolderNotificationRule(int _folderId, int _userId)
		/// <summary>
		/// gets notification rules assigned to _folderId given the users id _userId
		/// </summary>
		/// <param name="_folderId">the id of the folder whose rules are to be fetched</param>
		/// <param name="_projectId">the id of the project the folder exists in</param>
		/// <param name="_userId">the id of the user whose rules we're interested in fetching</param>
		/// <returns>the assigned folder rule, null if it does not exist</returns>
		public static FolderNotificationRule GetFolderNotificationRule(int _folderId, int _projectId, int _userId, FolderNotificationScope _scope)
		{
			// UniqueResult throws on more than one match, so there must be one rule per folder,
			// project, user and scope at most. It returns null when there is none.
			return
				NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(FolderNotificationRule))
				.Add(Restrictions.Eq("FolderId", _folderId))
				.Add(Restrictions.Eq("ProjectId", _projectId))
				.Add(Restrictions.Eq("OwnerUserId", _userId))
				.Add(Restrictions.Eq("Scope", _scope))
				.UniqueResult<FolderNotificationRule>();
		}
		#endregion

		#region public static IList<FolderNotificationRule> GetEffectiveFolderNotificationRulesForUser(int _projectId, int _folderId, int _userId)
		public static IList<FolderNotificationRule> GetEffectiveFolderNotificationRulesForUser(int _projectId, int _folderId, int _userId, FolderNotificationScope _scope)
		{
			//get all rules for the user and put them in a dictionary keyed by folderid
			Dictionary<int, FolderNotificationRule> rules = new List<FolderNotificationRule>(
				GetFolderNotificationRulesInUptree(_projectId, _folderId, _scope, _userId))
				.ToDictionary(fr => fr.FolderId);

			CachedProjectTree projectTree = ProjectTreeCache.Instance.GetCachedProjectTree(_projectId);

			List<FolderNotificationRule> retVal = new List<FolderNotificationRule>();
			
			// start at the level _folderId and work upward. Check if we've got a rule in every level
			// given by the key _folderId. 
			for (int currentFolderId = _folderId; ; )
			{
				if (rules.ContainsKey(currentFolderId))
				{
					FolderNotificationRule folderRule = rules[currentFolderId];
					
					//figure out if we need this rule
					if (folderRule.FolderId == _folderId || folderRule.Recursive)
					{
						retVal.Add(folderRule);
					}
				}
				
				if (currentFolderId == 0)
					break;

				currentFolderId = projectTree.GetParentFolderId(currentFolderId).GetValueOrDefault();
			}

			return retVal;
		}
		#endregion

		#region public static IList<NotificationTemplate> GetNotificationTemplates(int _projectId)
		/// <summary>
		/// Gets all the notification templates in a project
		/// </summary>
		/// <param name="_projectId">the project whose notification templates we are to fetch</param>
		/// <returns></returns>
		public static IList<NotificationTemplate> GetNotificationTemplates(int _projectId)
		{
			IQuery nativeQuery = NHibernateHelper.GetCurrentSession().GetNamedQuery("GetNotificationTemplateByProjectId");

			nativeQuery.SetInt32("projectId", _projectId);

			return nativeQuery.List<NotificationTemplate>();
		}
		#endregion

		#region public static void FetchNotificationInfo<T>(IList<T> _baseObjects, int _userId) where T : aquaThinBaseObject
		public static void FetchNotificationInfo<T>(IList<T> _baseObjects, int _userId) where T : aquaThinBaseObject
		{
			//create a look up dictionary to quickly match and update the notification info
			Dictionary<int, aquaThinBaseObject> lookupDic = new Dictionary<int, aquaThinBaseObject>();

			List<T> allBo = new List<T>(_baseObjects);

			const int PACKAGE_SIZE = 1000;

			int partitions = allBo.Count / PACKAGE_SIZE;

			// Runs partitions + 1 passes, so a list of 2500 objects gives 2500 / 1000 = 2 and
			// three batches of 1000, 1000 and 500. When the count is an exact multiple, for
			// example 2000, the last pass gets an empty range and queries with an empty id array.
			for (int i = 0; i <= partitions; ++i)
			{
				// Math.Min trims the last batch to whatever remains, so GetRange never reads past
				// the end of the list.
				List<T> localList = allBo.GetRange(i * PACKAGE_SIZE, Math.Min(PACKAGE_SIZE, allBo.Count - i * PACKAGE_SIZE));

				int[] boIds = new int[localList.Count];

				int currentIdx = 0;
				foreach (T tempBo in localList)
				{
					aquaThinBaseObject bo = (aquaThinBaseObject)tempBo;
					boIds[currentIdx++] = bo.Id;

					//add to dictionary
					lookupDic.Add(bo.Id, bo);

					//assume false
					bo.HasNotification = false;
				}

				// No scope restriction is applied, so a rule in any ItemNotificationScope marks
				// the object as having a notification.
				IList<ObjectNotificationRule> rules = NHibernateHelper.GetCurrentSession()
					.CreateCriteria(typeof(ObjectNotificationRule))
					.Add(Restrictions.Eq("OwnerUserId", _userId))
					.Add(Restrictions.In("ObjectId", boIds))
					.List<ObjectNotificationRule>();

				foreach (ObjectNotificationRule rule in rules)
				{
					// Every rule returned here was matched by an id from this batch, so the lookup
					// key is always present in the dictionary.
					lookupDic[rule.ObjectId].HasNotification = true;
				}
			}
		}
		#endregion

		#region public static void FetchNotificationInfo(aquaThinBaseObject _baseObject, int _userId)
		/// <summary>
		/// fills in the HasNotification property of the supplied aqua base object.
		/// </summary>
		/// <param name="_baseObject">The aqua base object</param>
		/// <param name="_userId">the id of the user for whom we're to check if she has notifications</param>
		public static void FetchNotificationInfo(aquaThinBaseObject _baseObject, int _userId)
		{
			// A null object is ignored, and no query is made.
			if (_baseObject == null)
				return;

			IList<ObjectNotificationRule> rules =
				NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ObjectNotificationRule))
				.Add(Restrictions.Eq("OwnerUserId", _userId))
				.Add(Restrictions.Eq("ObjectId", _baseObject.Id))
				.List<ObjectNotificationRule>();

			// The flag is written on both branches, so a stale true value is cleared when the user
			// has no rule.
			if (rules.Count > 0)
			{
				_baseObject.HasNotification = true;
			}
			else
			{
				_baseObject.HasNotification = false;
			}
		}

		/// <summary>
		/// The explicit interface member only forwards to the static method, so both paths behave
		/// the same way.
		/// </summary>
		void INotificationDataManager.FetchNotificationInfo(aquaThinBaseObject _baseObject, int _userId)
		{
			FetchNotificationInfo(_baseObject, _userId);
		}
		#endregion

		#region public static void SaveFolderNotificationRule(FolderNotificationRule _folderRule)
		/// <param name="_folderRule"></param>
		public static void SaveFolderNotificationRule(FolderNotificationRule _folderRule)
		{
			NHibernateHelper.GetCurrentSession().SaveOrUpdate(_folderRule);
		}
		#endregion

		#region public static IList<NotificationTemplate> GetNotificationTemplateByProjectTemplateId(int _projectTemplateId)
		/// <summary>
		/// get all notification templates associated with a project template document
		/// </summary>
		/// <param name="_projectTemplateId"></param>
		/// <returns>a list of notification templates, empty sequence if none found</returns>
		public static IList<NotificationTemplate> GetNotificationTemplateByProjectTemplateId(int _projectTemplateId)
		{
			IQuery nativeQuery = NHibernateHelper.GetCurrentSession().GetNamedQuery("GetNotificationTemplateByProjectTemplateId");

			nativeQuery.SetInt32("projectTemplateId", _projectTemplateId);

			return nativeQuery.List<NotificationTemplate>();
		}
		#endregion

		#region public static IList<NotificationTemplate> GetDefaultNotificationTemplates()
		/// <summary>
		/// Get well-known default notification templates for new projects
		/// </summary>
		/// <returns></returns>
		public static IList<NotificationTemplate> GetDefaultNotificationTemplates()
		{
			return NHibernateHelper.GetCurrentSession().GetNamedQuery("GetDefaultNotificationTemplates").List<NotificationTemplate>();
		}
		#endregion
	}
}
