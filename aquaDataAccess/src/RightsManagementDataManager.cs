/*
 * Reads customer and project user assignments, roles, customers, and the test case and scenario
 * ids tied to executions and process elements, and makes a few direct updates, all through the
 * NHibernate current session. Most members are static and fetch the session from the static
 * NHibernateHelper. The explicit interface members pass straight through to those statics. Only
 * UpdateCustomerStatus uses the injected helper. The related-object lookups return their ids
 * through out parameters and turn a null column into 0. Id-list lookups hand their lists to
 * InClauseHelper.RetrieveWithInClause.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestScenarios;
using aqua.Exceptions;
using aqua.Utils;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;

namespace aqua.DataAccess
{
    public class RightsManagementDataManager : IRightsManagementDataManager
    {
        /// <summary>
        /// Injected session source; only UpdateCustomerStatus reads from it, while every other
        /// member calls the static NHibernateHelper.GetCurrentSession().
        /// </summary>
        private readonly INHibernateHelper _nHibernateHelper;

        public RightsManagementDataManager(INHibernateHelper nHibernateHelper)
        {
            _nHibernateHelper = nHibernateHelper;
        }

        public static CustomerUserAssignment GetCustomerUserAssignmentForUserId(int _id)
        {
            // CreateCriteria("User") opens a sub-criteria on the User association, so the Id
            // restriction applies to the user's id rather than the assignment's id; UniqueResult
            // throws if more than one assignment matches that user.
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(CustomerUserAssignment))
                .CreateCriteria("User")
                .Add(Restrictions.Eq("Id", _id))
                .UniqueResult<CustomerUserAssignment>();
        }

        CustomerUserAssignment IRightsManagementDataManager.GetCustomerUserAssignmentForUserId(int userId)
        {
            // Lets callers holding the interface reach the same static query.
            return GetCustomerUserAssignmentForUserId(userId);
        }

        public static IList<ProjectUserAssignment> GetAllProjectUserAssignmentForUserIdAndProjectId(int _userId, int _projectId)
        {
            // The two Where calls are combined with AND, so only assignments matching both the
            // user and the project are returned.
            return NHibernateHelper.GetCurrentSession().QueryOver<ProjectUserAssignment>()
                .Where(pua => pua.User.Id == _userId)
                .Where(pua => pua.ProjectId == _projectId)
                .List();
        }

        public static int? GetCustomerIdForUserId(int _userId) {
            IQuery query = NHibernateHelper.GetCurrentSession().CreateQuery("select cua.CustomerId from CustomerUserAssignment cua where cua.User.Id = :Id");
            query.SetParameter<int>("Id", _userId);
			// List is used instead of UniqueResult, so several matching rows do not throw; the
			// first row is returned, and null when the user has no customer assignment.
			IList<int> results = query.List<int>();
			if (results.Count > 0)
				return results[0];
			return null;
		}
		
		public static IList<ProjectUserAssignment> GetProjectUserAssignmentsForUserId(int _id)
		{
			// As in GetCustomerUserAssignmentForUserId, the Id restriction is on the joined User,
			// and every project assignment of that user is returned.
			return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ProjectUserAssignment))
				.CreateCriteria("User")
					.Add(Restrictions.Eq("Id", _id))
				.List<ProjectUserAssignment>();
		}

        public static void GetProjectCustomerAssignments(
            int _userId, int _projectId, out IList<ProjectUserAssignment> _projectAssignments, out CustomerUserAssignment _customerAssignment)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            IQuery query = session.GetNamedQuery("GetProjectUserAssignmentByUserIdAndProjectId");
            query.SetInt32("UserId", _userId);
            query.SetInt32("ProjectId", _projectId);
            _projectAssignments = query.List<ProjectUserAssignment>();
            // The customer assignment is only queried when at least one project assignment exists;
            // otherwise the out parameter is set to null, so callers get both results or only an
            // empty project list.
            if (_projectAssignments != null && _projectAssignments.Count > 0)
            {
                foreach (ProjectUserAssignment projectAssignment in _projectAssignments)
                {
                    // this is to tell NHibernate explicitly to initialize the association in this case
                    NHibernate.NHibernateUtil.Initialize(projectAssignment);
                }
                // Reuses the query variable for the second named query with the same user and
                // project parameters.
                query = session.GetNamedQuery("GetCustomerUserAssignmentByUserIdAndProjectId");
                query.SetInt32("UserId", _userId);
                query.SetInt32("ProjectId", _projectId);
                _customerAssignment = query.UniqueResult<CustomerUserAssignment>();
            }
            else
            {
                _customerAssignment = null;
            }
        }

        public static IList<Role> GetRolesForProjectsInCustomer(int _customerId)
        {
            IQuery query = NHibernateHelper.GetCurrentSession().GetNamedQuery("GetAvailableProjectRolesForCustomer");
            query.SetInt32("CustomerId", _customerId);
            return query.List<Role>();
        }

        IList<Role> IRightsManagementDataManager.GetRolesForProjectsInCustomer(int customerId)
        {
            return GetRolesForProjectsInCustomer(customerId);
        }

        public static Customer GetCustomer(int _customerId)
        {
            return NHibernateHelper.GetCurrentSession().Get<Customer>(_customerId);
        }

        public IList<Customer> GetAllCustomers()
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria<Customer>().List<Customer>();
        }

        public static Role GetDefaultProjectAdministratorRole()
        {
            // Used when the DefaultProjectAdministratorRoleId app setting is missing or empty.
            int roleId = 3;

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DefaultProjectAdministratorRoleId"]))
            {
                // If the setting is present but not a valid integer, TryParse sets roleId to 0,
                // and the lookup below runs with id 0.
                Int32.TryParse(ConfigurationManager.AppSettings["DefaultProjectAdministratorRoleId"], out roleId);
            }

            Role role = NHibernateHelper.GetCurrentSession().Get<Role>(roleId);
            // Get returns null for a missing id, so an unknown configured id ends in this
            // exception rather than a null role.
            if (role == null)
            {
                throw new Exception(string.Format("The role with id {0} does not exist. Please check the DefaultProjectAdministratorRoleId setting in the web.config", roleId));
            }

            return role;
        }

        public static Role GetDefaultCustomerUserRole()
		{
			// Fixed role id with no configuration override; returns null if no role has this id.
			return NHibernateHelper.GetCurrentSession().Get<Role>(2);
		}

        public static Role GetDefaultCustomerAdminRole()
        {
            return NHibernateHelper.GetCurrentSession().Get<Role>(1);
        }

        /// <summary>
        /// This method retrieves the corresponding test scenario and test case id for a given diagram definitio d.
        /// </summary>
        /// <param name="_id">id of the DiagramDefinition</param>
        /// <param name="_testCaseId">0 if none exist</param>
        /// <param name="_testScenarioId">0 if none exist</param>
        public static void GetRelatedObjectIdsFromDiagramDefinition(int _id, out int _testCaseId, out int _testScenarioId)
        {
            IQuery query = NHibernateHelper.GetCurrentSession().GetNamedQuery("GetTestCaseIdTestScenarioIdByDiagramDefinition");
            query.SetInt32("id", _id);
            // Column 0 of the row holds the test case id and column 1 the test scenario id.
            object[] result = query.UniqueResult<object[]>();
            _testCaseId = result[0] != null ? (int)result[0] : 0;
            _testScenarioId = result[1] != null ? (int)result[1] : 0;
        }

        /// <summary>
        /// This method retrieves the corresponding test scenario and test case id for a given test job execution.
        /// 
        /// In the column _testJobExecutionType, it also returns the type of the test job execution. This is important
        /// for GUIDs use cases, where the type determines, whether we want to restrict permissions for viewing the specified test job execution
        /// to "readable" or to "executable".
        /// </summary>
        /// <param name="_id">id of the TestJobExecution</param>
        /// <param name="_testCaseId">0 if none exist</param>
        /// <param name="_testScenarioId">0 if none exist</param>
        /// <param name="_testJobExecutionType"></param>
        public static void GetRelatedObjectIdsFromTestJobExecution(int _id, out int _testCaseId, out int _testScenarioId, 
            out TestJobExecutionType _testJobExecutionType)
        {
            IQuery query = NHibernateHelper.GetCurrentSession().GetNamedQuery("GetTestCaseIdTestScenarioIdByTestJobExecution");
            query.SetInt32("id", _id);
            object[] result = query.UniqueResult<object[]>();
            // A missing execution throws here instead of returning zeros.
            if (result == null)
            {
                throw new aqua.Exceptions.ObjectNotFoundException(string.Format("The execution {0} has not been found.", _id));
            }
            _testCaseId = result[0] != null ? (int)result[0] : 0;
            _testScenarioId = result[1] != null ? (int)result[1] : 0;
            // Column 2 holds the execution type; a null type becomes the enum value 0.
            _testJobExecutionType = result[2] != null ? (TestJobExecutionType)result[2] : (TestJobExecutionType)0;
        }
        /// <summary>
        /// Unlike the other lookups, this one returns false instead of throwing when nothing
        /// matches.
        /// </summary>
        public static bool GetRelatedObjectIdsFromTestJobExecutionHostedFile(int _id, out int _testCaseId, out int _testScenarioId, out TestJobExecutionType _testJobExecutionType)
        {
            // The out parameters are set before the query so they are already assigned when the
            // method returns false.
            _testCaseId = 0;
            _testScenarioId = 0;
            _testJobExecutionType = 0;
            // Joins executions to their attached files and keeps the execution that owns the file
            // with this id. The projection yields test case id, test scenario id and execution
            // type, and SingleOrDefault gives null when no row matches.
            object[] result = NHibernateHelper.GetCurrentSession().QueryOver<TestJobExecution>()
                .JoinQueryOver<HostedFileInfo>(tje => tje.AttachedFiles)
                .Where(hf => hf.Id == _id)
                .SelectList(list => list
                    .Select(tje => tje.TestCase.Id)
                    .Select(tje => tje.TestScenario.Id)
                    .Select(tje => tje.TestJobExecutionType)
                ).SingleOrDefault<object[]>();
            
            if (result == null)
            {
                return false;
            }

            _testCaseId = result[0] != null ? (int)result[0] : 0;
            _testScenarioId = result[1] != null ? (int)result[1] : 0;
            _testJobExecutionType = result[2] != null ? (TestJobExecutionType)result[2] : (TestJobExecutionType)0;

            return true;
        }

        /// <summary>
        /// This method retrieves the corresponding test scenario and test case id for a given process element execution.
        /// </summary>
        /// <param name="_id">id of the ProcessElementExecution</param>
        /// <param name="_testCaseId">0 if none exist</param>
        /// <param name="_testScenarioId">0 if none exist</param>
        public static void GetRelatedObjectIdsFromProcessElementExecution(int _id, out int _testCaseId, out int _testScenarioId)
        {
            IQuery query = NHibernateHelper.GetCurrentSession().GetNamedQuery("GetTestCaseIdTestScenarioIdByProcessElementExecution");
            query.SetInt32("id", _id);
            object[] result = query.UniqueResult<object[]>();
            if (result == null)
            {
                throw new aqua.Exceptions.ObjectNotFoundException(string.Format("The process element execution {0} has not been found.", _id));
            }
            _testCaseId = result[0] != null ? (int)result[0] : 0;
            _testScenarioId = result[1] != null ? (int)result[1] : 0;
        }

		/// <summary>
		/// This method retrieves the corresponding test cases and script for a given process element (SequenceStep).
		/// _testCaseIds should contain only one test case.
		/// </summary>
		/// <param name="_id">id of the process element</param>
		/// <param name="_testCaseIds">list with one test case id, or empty if none exists</param>
		/// <param name="_scriptId">script id of the scipt of the given process element, or of its parent if it is a call activity</param>
		public static void GetRelatedObjectIdsFromProcessElement(int _id, out IList<int> _testCaseIds, out int _scriptId)
		{
            ISession session = NHibernateHelper.GetCurrentSession();
            int id = _id;
			// When the element has a parent, the parent's id replaces the given id, so both
			// queries below run against the parent instead.
			int? parentId = session.GetNamedQuery("GetParentProcessElementId").SetInt32("id", id).UniqueResult<int?>();
			if (parentId.HasValue)
			{
				id = parentId.Value;
			}
			_testCaseIds = session.GetNamedQuery("GetTestCasesByProcessElementId").SetInt32("id", id).List<int>();
		    // A null script id becomes 0.
		    _scriptId = session.GetNamedQuery("GetScriptByProcessElementId").SetInt32("id", id).UniqueResult<int?>() ?? 0;
		}



        public static IList<ProjectUserAssignment> GetProjectUserAssignmentsForProjectIds(List<int> _projectIds)
        {
            // Null or empty input returns an empty list before any query is built, so no parameter
            // list is ever bound empty.
            if (_projectIds == null || _projectIds.Count == 0)
            {
                return new List<ProjectUserAssignment>();
            }

            ISession session = NHibernateHelper.GetCurrentSession();

            // The lambda runs for each partial id list that RetrieveWithInClause passes to it,
            // binding that list as the projectIds parameter.
            return InClauseHelper.RetrieveWithInClause(_projectIds,
                    (IList<int> partialIds) =>
                    {
                        IQuery query = session.GetNamedQuery("GetProjectUserAssignmentForProjectIds");
                        query.SetParameterList("projectIds", partialIds);
                        return query.List<ProjectUserAssignment>();
                    });                       
        }


        /// <summary>
		/// Returns a list of all non-customer-admin user assignments. 
		/// </summary>
		/// <param name="_projectId"></param>
		/// <returns></returns>
        public static IList<ProjectUserAssignment> GetProjectUserAssignmentsForProjectId(int _projectId)
        {
            IQuery query = NHibernateHelper.GetCurrentSession().GetNamedQuery("GetProjectUserAssignmentForProjectId");
            query.SetInt32("projectId", _projectId);
            return query.List<ProjectUserAssignment>();
        }

		/// <summary>
		/// Returns a list of all user assignments, including customer-admin user assignments.
		/// </summary>
		/// <param name="_projectId"></param>
		/// <returns></returns>
		public static IDictionary<int, IList<ProjectUserAssignment>> GetAllProjectUserAssignmentsForProjectId(int _projectId)
		{
			IQuery query = NHibernateHelper.GetCurrentSession().GetNamedQuery("GetAllProjectUserAssignmentForProjectId");
			query.SetInt32("projectId", _projectId);
			IList<ProjectUserAssignment> result = query.List<ProjectUserAssignment>();
			IDictionary<int, IList<ProjectUserAssignment>> usersWithProjectAssignments = new Dictionary<int, IList<ProjectUserAssignment>>();
			// Groups the assignments by the key the delegate returns, User.Id, so each user maps
			// to all of their assignments in the project; a null result leaves the empty
			// dictionary.
			if (result != null) {
				usersWithProjectAssignments = CollectionsUtil.ConvertListToDictionaryOfLists(result, delegate(ProjectUserAssignment entry)
				{
					return entry.User.Id;
				} );
			}
			return usersWithProjectAssignments;
		}
		
		/// <summary>
		/// Same as the single-argument overload, but the named query also filters by user.
		/// </summary>
		public static IList<ProjectUserAssignment> GetProjectUserAssignmentsForProjectId(int _projectId, int _userId)
		{
			IQuery query = NHibernateHelper.GetCurrentSession().GetNamedQuery("GetProjectUserAssignmentForProjectAndUserId");
			query.SetInt32("projectId", _projectId);
			query.SetInt32("userId", _userId);
			return query.List<ProjectUserAssignment>();
		}
	    
		/// <summary>
		/// Returns a list of all user assignments for a given project and folder.
		/// </summary>
		/// <param name="_projectId"></param>
		/// <param name="_folderId"></param>
		/// <returns></returns>
		public static IList<ProjectUserAssignment> GetProjectUserAssignments(int _projectId, int _folderId)
		{
			// Both the folder and the project must match.
			return NHibernateHelper.GetCurrentSession()
                .QueryOver<ProjectUserAssignment>()
                    .Where(pua => pua.FolderId == _folderId && pua.ProjectId == _projectId)
                .List();
		}
        
        public static void DeleteAllProjectUserAssignments(int _projectId, int _folderId)
        {
            // Loads the matching assignments and deletes them one at a time through the session,
            // so each delete is an entity delete rather than a bulk statement.
            IList<ProjectUserAssignment> assignments = GetProjectUserAssignments(_projectId, _folderId);
            foreach(var assignment in assignments) {
                DeleteProjectUserAssignment(assignment);
            }
        }        
        
        public static void DeleteProjectUserAssignment(ProjectUserAssignment _userAssignement)
        {
            NHibernateHelper.GetCurrentSession().Delete(_userAssignement);
        }

        public static IList<CustomerUserAssignment> GetCustomerUserAssignmentsForCustomer(int _customerId)
        {
            IQuery query = NHibernateHelper.GetCurrentSession().GetNamedQuery("GetUserAssignmentsForCustomerId");
            query.SetInt32("customerId", _customerId);
            return query.List<CustomerUserAssignment>();
        }

		/// <summary>
		/// Update the last login of a user.
		/// </summary>
		/// <param name="_userId"></param>
		/// <param name="_lastLogin"></param>
		public static void UpdateLastLogin(int _userId, long _lastLogin)
		{
			// The HQL bulk update runs directly in the database and does not change a User already
			// loaded in this session, so that instance keeps its old LastLogin.
			NHibernateHelper.GetCurrentSession().CreateQuery("update User set LastLogin=:lastLogin where Id=:id")
				.SetParameter<int>("id", _userId)
				.SetParameter<long>("lastLogin", _lastLogin)
				.ExecuteUpdate();
		}

        public void UpdateCustomerStatus(int customerId, CustomerStatus status)
        {
            // The LINQ Update runs as one DML statement that sets only CustomerStatus on the
            // matching row without loading Customer entities; an unknown id updates nothing and
            // raises no error.
            _nHibernateHelper.GetCurrentSession().Query<Customer>()
                .Where(c => c.Id == customerId)
                .Update(_ => new Customer { CustomerStatus = status });
        }
    }
}
