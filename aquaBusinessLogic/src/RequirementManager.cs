using DevExpress.Spreadsheet;
using log4net.Repository.Hierarchy;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DataAccess.DataFetch;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto;
using aqua.Dto.AttributeManagement;
using aqua.Dto.BaseObject;
using aqua.Dto.Requirements;
using aqua.Dto.RightsManagement;
using aqua.Dto.Util;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.Remoting;
using aqua.Utils;
using aqua.Utils.Touples;
using aqua.DI;
using System.Runtime.InteropServices.WindowsRuntime;
using FlexCel.Core;
using aqua.Dto.Security;

namespace aqua.BusinessLogic
{
	/// <summary>
	/// This class is responsible for business behavior of requirements
	/// </summary>
	[ExposeRemoting(SoapUrl = "RequirementManager.soap")]
  public class RequirementManager : MarshalByRefObject, IRequirementManager
	{
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(RequirementManager));

		#region Constructors
		private readonly IServerRequirementManager _serverRequirementManager;
		private readonly ISessionScopeProvider _sessionScopeProvider;
		/// <summary>
		/// Dependencies are injected here; the parameterless constructor resolves the same two
		/// services from the service locator.
		/// </summary>
		public RequirementManager(IServerRequirementManager serverRequirementManager, ISessionScopeProvider sessionScopeProvider)
		{
			this._serverRequirementManager = serverRequirementManager;
			this._sessionScopeProvider = sessionScopeProvider;
		}


		/// <summary>
		/// Sole parameterless constructor using service locator to query the dependencies
		/// </summary>
		public RequirementManager()
			: this(ServiceLocator.ServiceProvider.GetRequiredService<IServerRequirementManager>(), ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>())
		{ }

		#endregion

		#region Root Level Operations

		/// <summary>
		/// Returns a requirement with a specific id.
		/// Lookups are done with respect to permissions on the requirements parent.
		/// </summary>
		/// <param name="_id">requirement identifier</param>
		/// <returns>cached requirement if available or retrieved from database</returns>
		public Requirement GetRequirementById(int _id)
		{
			// A null client version turns version checking off, and the deprecated flag is
			// discarded.
			bool outDeprecated;
			return this.GetRequirementById(_id, null, out outDeprecated);
		}

		/// <summary>
		/// Returns a requirement with a specific id and client element version.
		/// Lookups are done with respect to permissions on the requirements parent.
		/// </summary>
		/// <param name="_id">requirement identifier</param>
		/// <param name="_clientElementVersion">client element version of requirement or null if checking is disabled.</param>
		/// <param name="_clientElementDeprecated">determines if the provided client element version is deprecated</param>
		/// <returns>cached requirement if available or retrieved from database</returns>
		public Requirement GetRequirementById(int _id, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated)
		{
			// The permission check happens before any session is opened; a refusal throws
			// PermissionException with the check result.
			PermissionCheckResult setPermResult = ServerRightsManager.GetUserRightsForBaseObjectById(_id).AllowViewContent();

			if (setPermResult == PermissionCheckResult.allowed)
			{
				using (new ReadOnlySessionScope())
				{
					return this._serverRequirementManager.GetRequirementById(_id, _clientElementVersion, out _clientElementDeprecated, ServerRightsManager.GetCurrentUserID());
				}
			}

			throw new PermissionException(setPermResult);
		}

		/// <summary>
		/// Returns a requirement with a specific id after checking edit rights. Again lookups are made depending on the user's access rights towards the requirements parent.
		/// </summary>
		/// <param name="_id">requirement identifier</param>
		/// <returns>cached requirement if available or retrieved from database</returns>
		public Requirement GetRequirementByIdStartEditMode(int _id)
		{
			bool outDeprecated;
			// A null client version turns version checking off, and the deprecated flag is
			// discarded.
			return this.GetRequirementByIdStartEditMode(_id, null, out outDeprecated);
		}

		/// <summary>
		/// Returns a requirement with a specific id after checking edit rights.
		/// Again lookups are made depending on the user's access rights towards the requirements parent.
		/// </summary>
		/// <param name="_id">requirement identifier</param>
		/// <param name="_clientElementVersion">client element version of requirement or null if checking is disabled.</param>
		/// <param name="_clientElementDeprecated">determines if the provided client element version is deprecated</param>
		/// <returns>cached requirement if available or retrieved from database</returns>
		public Requirement GetRequirementByIdStartEditMode(
			int _id, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated)
		{
			var setPermissions = ServerRightsManager.GetUserRightsForBaseObjectById(_id);
			// Both the edit right and the view right must be allowed; the combined result is what
			// gets thrown on refusal.
			var setPermResult = UserRightsContainer.And(setPermissions.AllowEditItem(), setPermissions.AllowViewContent());

			if (setPermResult == PermissionCheckResult.allowed)
			{
				// The edit lock is written and committed in its own read-write scope before the
				// requirement is read. The lock therefore stays in place even if the later read
				// fails.
				using (var session = new ReadWriteSessionScope())
				{
					BaseObjectLockingManager loSessionLockingManager = new BaseObjectLockingManager();
					loSessionLockingManager.StartEditModeConsiderOwnLocks(_id, setPermissions.SessionId, setPermissions.UserId);
					session.Commit();
				}

				// The read uses a separate read-only scope from the provider, so it sees the
				// committed lock state.
				var readOnlySessionScope = this._sessionScopeProvider.CreateReadOnlySessionScope();
                using (readOnlySessionScope)
                {
                    return this._serverRequirementManager.GetRequirementById(_id, _clientElementVersion,
                        out _clientElementDeprecated, ServerRightsManager.GetCurrentUserID());
                }
            }

            throw new PermissionException(setPermResult);
        }

        /// <summary>
        /// This function is called when a requirement is saved
        /// </summary>
        /// <param name="_requirement"> requirement dto that should be saved</param>
        /// <returns>Id of saved requirement</returns>
        public int SaveRequirement (Requirement _requirement, bool _finishEditMode)
		{
			// No subrequirements are saved or deleted through this overload, and the
			// subrequirement ids are discarded.
			SaveRequirementWithSubrequirements(_requirement, _finishEditMode, null, null, out int loOutRequirementId, out IList<int> unusedVariable1);
			return loOutRequirementId;
		}

        /// <summary>
        /// Save a requirement together with its subrequirements. This is done to NOT INTERFERE with
        /// SaveDelayedRequirements because otherwise the Requirement objects would lock not only the
        /// tn_common_baseobject records but potentially even the tn_baseobject_req_impl records (ADOX), resulting in deadlocks
        /// and lock timeouts.
        /// </summary>
        /// <param name="_subrequirements">
        /// CAUTION! These are read per reference, NO DEEP COPIES ARE MADE!
        /// Any modification to the properties'infos performed outside this method will NOT TAKE
        /// any effect on the persistent objects.
        /// </param>
        public void SaveRequirementWithSubrequirements(Requirement _requirement, bool _finishEditMode,
            IList<Requirement> _subrequirements, IList<Requirement> _subrequirementsToDelete, out int _outRequirementId, out IList<int> _outSubrequirementsIds)
        {
            // These project rights are also passed down to the save, not just used for the create
            // check.
            UserRightsInProject setPermissionsInProject = ServerRightsManager.GetUserRightsInProjectByBaseObject(_requirement);
            PermissionCheckResult setPermResult;

            // Id 0 marks a new requirement. A new one needs the create right in its project
            // folder; an existing one needs the edit right on itself.
            if (_requirement.Id == 0)
            {
                setPermResult = setPermissionsInProject.AllowCreateItem(_requirement.ObjectType, ((aquaThinBaseObject)_requirement).ProjectFolderId);
            }
            else
            {
                setPermResult = ServerRightsManager.GetUserRightsForBaseObjectById(_requirement.Id).AllowEditItem();
            }

            if (setPermResult == PermissionCheckResult.allowed)
            {
                try
                {
                    using (var session = new ReadWriteSessionScope())
                    {
                        this._serverRequirementManager.SaveRequirementWithSubrequirements(_requirement, _finishEditMode, _subrequirements, _subrequirementsToDelete, true, setPermissionsInProject, out _outRequirementId, out _outSubrequirementsIds);
                        session.Commit();
                    }
                }
                catch (NHibernate.StaleObjectStateException e)
                {
                    throw new ObjectModifiedInBetweenException("Object " + e.Identifier + " has been modified in between.");
                }
            }
            else
            {
                throw new PermissionException(setPermResult);
            }
        }

        /// <summary>
        /// Assigns a parent requirement to a list of requirements
        /// </summary>
        /// <param name="_requirementIds">the requirements to assign the new parent</param>
        /// <param name="_parentRequirementId">the id of parent requirement to assigns to</param>
        public void SetParentRequirement(List<int> _requirementIds, int _parentRequirementId)
		{
			// The parent's result is computed first but only thrown after every child has passed.
			// A failing child is therefore reported ahead of a failing parent, and nothing is
			// changed unless all are editable.
			UserRightsForBaseObject rightsForParent = ServerRightsManager.GetUserRightsForBaseObjectById(_parentRequirementId);
			var setPermResult = rightsForParent.AllowEditItem();

			foreach (var id in _requirementIds)
			{
				var res = ServerRightsManager.GetUserRightsForBaseObjectById(id).AllowEditItem();

				if (res != PermissionCheckResult.allowed)
				{
					throw new PermissionException(res);
				}
			}

			if (setPermResult == PermissionCheckResult.allowed)
			{
                using (var session = new ReadWriteSessionScope())
                {
                    // The new parent's rights supply the user id recorded for the change.
                    ServerRequirementManager.SetParentRequirement(_requirementIds, _parentRequirementId, rightsForParent.UserId);
                    session.Commit();
                }
            }
			else
			{
				throw new PermissionException(setPermResult);
			}
		}

        #endregion

        #region Subrequirement Operations


        /// <summary>
        /// This function is called to get the subrequirements of requirement with the given id
        /// </summary>
        /// <param name="_parentRequirementId">The id of the requirement that the subrequirements are to be returned</param>
        /// <returns>IList of subrequirements</returns>
        public IList<Subrequirement> GetSubrequirements(int _parentRequirementId, bool _startEditMode)
		{
			// Id 0 returns an empty list without any permission check.
			if(_parentRequirementId == 0)
			{
				return new List<Subrequirement>();
			}

			UserRightsInCustomer setPermissions = ServerRightsManager.GetUserRightsInCustomer();
			var setPermResult = ServerRightsManager.GetUserRightsForBaseObjectById(_parentRequirementId).AllowViewContent();

			if (setPermResult == PermissionCheckResult.allowed)
			{
                // A read-write scope is used because, with _startEditMode, fetching
                // subrequirements may take locks that must be committed.
                using (var session = new ReadWriteSessionScope())
                {
                    IList<Subrequirement> subrequirements = ServerRequirementManager.GetSubrequirements(_parentRequirementId, _startEditMode, setPermissions);
                    session.Commit();
                    return subrequirements;
                }
            }
			else
			{
				throw new PermissionException(setPermResult);
			}
		}

        /// <summary>
        /// This function is called to get the subrequirements of roots in _rootRequirementsIds
        /// This function is called to get subrequirements trees for particular root ids,
        /// all subtrees will be returned in one big list (requirements in the resulting
        /// list are not sorted accordingly to its hierarchy)
        /// </summary>
        /// <returns>IList of subrequirements</returns>
        public IList<Subrequirement> GetSubrequirementsTrees(IList<int> _rootRequirementsIds, bool _startEditMode)
        {
            // An empty id list returns an empty list without any permission check.
            if (_rootRequirementsIds.Count > 0)
            {
                var setPermissions = ServerRightsManager.GetUserRightsInCustomer();

                // All roots are checked for view rights before any session is opened or any lock
                // is taken.
                foreach (int id in _rootRequirementsIds) 
                {
                    PermissionCheckResult setPermResult = ServerRightsManager.GetUserRightsForBaseObjectById(id).AllowViewContent();

                    if (setPermResult != PermissionCheckResult.allowed)
                    {
                        throw new PermissionException(setPermResult);
                    }
                }

                using (ReadWriteSessionScope session = new ReadWriteSessionScope())
                {
                    List<Subrequirement> result = new List<Subrequirement>();
                    foreach (int id in _rootRequirementsIds)
                    {
                        Requirement req = RequirementDataManager.GetRequirementById(id);
                        // In edit mode each root additionally needs the save right and is locked
                        // for this session and user.
                        if (_startEditMode)
                        {
                            PermissionCheckResult setPermResult = setPermissions.AllowSaveItem(req);
                            if (setPermResult != PermissionCheckResult.allowed)
                            {
                                throw new PermissionException(setPermResult);
                            }

                            BaseObjectLockingManager loSessionLockingManager = new BaseObjectLockingManager();
                            loSessionLockingManager.StartEditModeConsiderOwnLocks(id, setPermissions.SessionId, setPermissions.UserId);
                        }

                        // Every id passed in must be a root; a root with a parent aborts the whole
                        // call with InvalidOperationException.
                        if (req.Parent != null)
                        {
                            throw new InvalidOperationException("Root node already has parent");
                        }

                        // Forces the lazy ScreenShots collection to load while the session is
                        // open, so it can still be read after the scope ends.
                        NHibernateUtil.Initialize(((aquaBaseObject)req).ScreenShots);
                        Subrequirement subreq = new Subrequirement(((aquaMinimalBaseObject)req).Id, ((aquaMinimalBaseObject)req).Name);
                        subreq.Requirement = req;
                        // The edit status is set from the save right whether or not edit mode was
                        // requested.
                        subreq.EditStatus = setPermissions.AllowSaveItem(req) == PermissionCheckResult.allowed ? SubrequirementEditStatus.MAY_EDIT : SubrequirementEditStatus.NOT_EDITABLE;

                        result.Add(subreq);
                        // Each root comes directly before its own subtree, and trees follow the
                        // input order; within a subtree there is no hierarchy ordering.
                        result.AddRange(ServerRequirementManager.GetSubrequirements(id, _startEditMode, setPermissions));
                    }
                    session.Commit();
                    return result;
                }
            }
            else
            {
                return new List<Subrequirement>();
            }
        }

        #endregion

        #region general methods

        /// <summary>
        /// This function provides all possible top level requirements
        /// </summary>
        /// <returns>IList of requirements.</returns>
        public IList<RequirementsTreeElement> GetRequirementsTopLevelTree(int _requirementId)
		{
			var setPermResult = ServerRightsManager.GetUserRightsForBaseObjectById(_requirementId).AllowViewContent();
			if (setPermResult == PermissionCheckResult.allowed)
			{
				using (new ReadOnlySessionScope())
				{
					return RequirementDataManager.GetRequirementsTopLevelTree(_requirementId);
				}
			}

			throw new PermissionException(setPermResult);
		}

		public BatchOperationResult SeparateRequirements(IList<int> _requirementIds)
		{

            IList<IdTypeHolder> loObjectsToRefresh = new List<IdTypeHolder>();
            IList<ObjectUserHolder> loLockedObjects = new List<ObjectUserHolder>();
            IList<aquaThinBaseObject> loNoPermissionsObjects = new List<aquaThinBaseObject>();
            if (_requirementIds.Count > 0)
            {
                // The project rights of the first id are used to check every id in the batch.
                UserRightsInProject userRightsInProject = ServerRightsManager.GetUserRightsInProjectByBaseObjectId(_requirementIds[0]);

                foreach (int iRequirementId in _requirementIds)
                {
                    try
                    {
                        _log.Debug("Going to separate requirement: " + iRequirementId);
                        // Each requirement gets its own scope and commit. A later failure does not
                        // undo requirements already separated, and only ObjectLockedException is
                        // caught, so any other exception stops the rest of the batch.
                        using (var session = new ReadWriteSessionScope())
                        {
                            Requirement oRequirement = RequirementDataManager.GetRequirementById(iRequirementId);
                            // Without edit rights the requirement is only reported back; the scope
                            // ends without Commit.
                            if (userRightsInProject.AllowEditItem(oRequirement) == PermissionCheckResult.allowed)
                            {
                                ServerRequirementManager.SeparateRequirement(oRequirement, userRightsInProject.UserId);
                                session.Commit();
                                loObjectsToRefresh.Add(new IdTypeHolder(iRequirementId, ObjectType.Requirement));
                            }
                            else
                            {
                                loNoPermissionsObjects.Add(oRequirement);
                            }
                        }
                        _log.Debug("Successfully separated requirement: " + iRequirementId);
                    }
                    catch (ObjectLockedException e)
                    {

                        _log.Debug("Requirement: " + iRequirementId + " was locked and cannto be separated");

                        // The locked object can differ from the requirement being separated, so
                        // locked objects are de-duplicated by LockedObjectId and each one is
                        // reported once.
                        bool LookedObjectAdded = false;
                        foreach (ObjectUserHolder oThinBaseObject in loLockedObjects)
                        {
                            if (oThinBaseObject.Object.Id == e.LockedObjectId)
                            {
                                LookedObjectAdded = true;
                                break;
                            }
                        }

                        if (!LookedObjectAdded)
                        {
                            // The read-write scope is already disposed here, so the locked object
                            // is read in a fresh read-only scope.
                            using (new ReadOnlySessionScope())
                            {
                                aquaThinBaseObject loLockedObject = ServerBaseObjectManager.GetThinBaseObject(e.LockedObjectId);
                                loLockedObjects.Add(new ObjectUserHolder(loLockedObject, e.LockingUser));
                            }
                        }
                    }
                }
            }

			// Empty input returns a result with all three lists empty.
			return new BatchOperationResult(loObjectsToRefresh, loLockedObjects, loNoPermissionsObjects);
        }

		#endregion

		#region filter helper methods

		public IList<string> GetRequirementAheadVersionsForProject(int _projectId){

			UserRightsInCustomer userRightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

			// Project access is checked first. After that, either LoginAbility or a customer role
			// with id 1 is enough to read the values.
			if (!userRightsInCustomer.AllowProjectAccess(_projectId))
			{
				throw new PermissionException("Not permitted to access project " + _projectId);
			}

			if (userRightsInCustomer.LoginAbility || userRightsInCustomer.CustomerRole.Id == 1)
			{
				using (new ReadOnlySessionScope())
				{
					IDataFetchProjectInfo loDataFetchInfo =
					BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(ObjectType.Requirement, _projectId, 0, true, userRightsInCustomer);
					// Values of ImplementedIn and ValidFor are merged into one list, which is
					// returned sorted.
					AheadVersionsListHelper vers = new AheadVersionsListHelper();
					var implemented_in = BaseObjectDataManager.GetDistinctFieldValues(ObjectType.Requirement, loDataFetchInfo, "ImplementedIn");
					vers.AddValues(implemented_in);
					var valid_for = BaseObjectDataManager.GetDistinctFieldValues(ObjectType.Requirement, loDataFetchInfo, "ValidFor");
					vers.AddValues(valid_for);

					return vers.GetSortedList();
				}

			}
			// Reached when the user has project access but neither LoginAbility nor role id 1.
			throw new PermissionException(PermissionCheckResult.forbidden);
		}

        /// <summary>
        /// This function is called to get direct child requirements ids of requirement with the given id
        /// </summary>
        /// <param name="_requirementId">The id of the requirement that the subrequirements are to be returned</param>
        /// <param name="_directOnly">Bool that says if only direct subrequirements should be found</param>
        /// <returns>Ids of subrequirements (distinct)</returns>
        public IList<int> GetSubrequirementsIds(int _requirementId, bool _directOnly)
        {
            PermissionCheckResult setPermResult = ServerRightsManager.GetUserRightsForBaseObjectById(_requirementId).AllowViewContent();
            if (setPermResult == PermissionCheckResult.allowed)
            {
                using (new ReadOnlySessionScope())
                {
                    if (_directOnly)
                    {
                        return RequirementDataManager.GetDirectSubrequirementsIds(_requirementId);
                    }
                    else
                    {
                        return RequirementDataManager.GetAllSubrequirementsIds(_requirementId);
                    }
                }
            }
            else
            {
                throw new PermissionException(setPermResult);
            }
        }

        /// <summary>
        /// This function is called to get child requirements ids of requirements with the given ids
        /// </summary>
        /// <param name="_requirementIds">The ids of the requirements that the subrequirements are to be returned</param>
        /// <param name="_directOnly">Bool that says if only direct subrequirements should be found</param>
        /// <returns>Dictionary with parent and children requirements relations</returns>
        public IDictionary<int, IList<int>> GetSubrequirementsIds(IList<int> _requirementIds, bool _directOnly)
        {
            // Every id is checked before anything is read. A duplicate id makes Dictionary.Add
            // throw ArgumentException.
            foreach (int requirementId in _requirementIds)
            {
                PermissionCheckResult setPermResult = ServerRightsManager.GetUserRightsForBaseObjectById(requirementId).AllowViewContent();
                if (setPermResult != PermissionCheckResult.allowed)
                {
                    throw new PermissionException(setPermResult);
                }
            }
            using (new ReadOnlySessionScope())
            {
                Dictionary<int, IList<int>> result = new Dictionary<int, IList<int>>();
                foreach(int requirementId in _requirementIds)
                {
                    if (_directOnly)
                    {
                        result.Add(requirementId, RequirementDataManager.GetDirectSubrequirementsIds(requirementId));
                    }
                    else
                    {
                        result.Add(requirementId, RequirementDataManager.GetAllSubrequirementsIds(requirementId));
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// This function is called to get child requirements subhierarchies ids of requirements with the given ids.
        /// ALL subhierarchies are included in one list.
        /// </summary>
        /// <param name="_requirementIds">The ids of the requirements that the subrequirements are to be returned</param>
        /// <returns>List of pairs of a parent requirement and its subhierarchy requirements</returns>
        public IList<Pair<Requirement, IList<Requirement>>> GetRequirementSubHierachies(IList<int> _requirementIds)
        {
            // Null or empty input returns null, not an empty list.
            if(_requirementIds == null || _requirementIds.Count == 0)
            {
                return null;
            }
            var setPermissions = ServerRightsManager.GetUserRightsInCustomer();
            foreach (int requirementId in _requirementIds)
            {

                PermissionCheckResult setPermResult = ServerRightsManager.GetUserRightsForBaseObjectById(requirementId).AllowViewContent();

                if (setPermResult != PermissionCheckResult.allowed)
                {
                    throw new PermissionException(setPermResult);
                }
            }
            using (new ReadOnlySessionScope())
            {
                IDictionary<int, int> originalIndexes = new Dictionary<int, int>();
                // A duplicate id in the input makes Add throw ArgumentException before any
                // hierarchy is built.
                for(int i = 0; i < _requirementIds.Count; i++)
                {
                    originalIndexes.Add(_requirementIds[i], i);
                }

                IDictionary<int, IList<int>> result = new Dictionary<int, IList<int>>();
                // Collapses overlapping hierarchies. An id is skipped if it is already a key or
                // lies inside a kept subtree. If a new id's subtree contains keys kept earlier,
                // those keys are dropped because they are now covered. Example: input [5, 2] with
                // 5 a child of 2 gives 5 first, then 2 whose subtree holds 5, so only key 2
                // remains. Input [2, 5] keeps 2 and skips 5.
                foreach (var requirementId in _requirementIds)
                {
                    bool wasIdAdded = false;
                    foreach (var parentId in result.Keys)
                    {
                        if (requirementId == parentId)
                        {
                            wasIdAdded = true;
                        }
                        else if (result[parentId].Contains(requirementId))
                        {
                            wasIdAdded = true;
                        }
                    }
                    if (!wasIdAdded)
                    {
                        IList<int> childrenIds = RequirementDataManager.GetAllSubrequirementsIds(requirementId);
                        result.Add(requirementId, childrenIds);
                        //checking if there are parent-children relations in already added requirements
                        //e.g subhierarchy of one of already added requirements leads to required one
                        //in that case the subhierarchy contains not only required one but its parent too and
                        //list with all parents aka initial set needs to be cleaned
                        var entriesToRemove = new List<int>();
                        // Keys to drop are collected first and removed afterwards, because
                        // removing from a Dictionary while enumerating it throws
                        // InvalidOperationException.
                        foreach (var parentId in result.Keys)
                        {
                            if (childrenIds.Contains(parentId))
                            {
                                entriesToRemove.Add(parentId);
                            }
                        }
                        foreach (var entry in entriesToRemove)
                        {
                            result.Remove(entry);
                        }
                    }
                }
                //sorting result inside our dict by keys to be sure that it contains requirements received in parameters by order asked
                List<int> requirementsOrder = result.Keys.ToList();
                // Dictionary enumeration order is not guaranteed, so kept keys are sorted by their
                // position in the input. Example: kept keys 7 (input index 2) and 3 (index 0) come
                // out as 3, 7.
                requirementsOrder.Sort((a, b) => originalIndexes[a].CompareTo(originalIndexes[b]));

                IList<Pair<Requirement, IList<Requirement>>> finalResult = new List<Pair<Requirement, IList<Requirement>>>();
                foreach (var parentId in requirementsOrder)
                {
                    bool LK = false;
                    // Each requirement is loaded with no client version to check, so the
                    // deprecated flag is ignored. Every child costs its own lookup.
                    var parentReq = _serverRequirementManager.GetRequirementById(parentId, null, out LK, ServerRightsManager.GetCurrentUserID());
                    var subHierarchy = new List<Requirement>();
                    foreach (var childId in result[parentId])
                    {
                        var childReq = _serverRequirementManager.GetRequirementById(childId, null, out LK ,ServerRightsManager.GetCurrentUserID());
                        subHierarchy.Add(childReq);
                    }
                    var obj = new Pair<Requirement, IList<Requirement>>(parentReq, subHierarchy);
                    finalResult.Add(obj);
                }
                return finalResult;
            }
        }

        /// <summary>
        /// Only view rights on the parent requirement are checked here; the customer-wide rights
        /// are passed on with the request.
        /// </summary>
        public void RearrangeSubrequirements(int _requirementId, IList<RequirementHierarchyInfo> _subrequirements, bool _ignoreOwnEditLocks)
        {
            var setPermResult = ServerRightsManager.GetUserRightsForBaseObjectById(_requirementId).AllowViewContent();
            if (setPermResult != PermissionCheckResult.allowed)
            {
                throw new PermissionException(setPermResult);
            }
            UserRightsInCustomer permissions = ServerRightsManager.GetUserRightsInCustomer();
            ServerRequirementManager.RearrangeSubrequirements(_requirementId, _subrequirements, _ignoreOwnEditLocks, permissions);
        }

        #endregion
    }

	}
