/*
 * Fetches a user's tasks from the current NHibernate session through one static criteria query;
 * the class holds no state.
 */
using System.Collections.Generic;
using aqua.Dto.UserTask;
using NHibernate;
using NHibernate.Criterion;

namespace aqua.DataAccess
{
    public class UserTaskDataManager
    {
        public UserTaskDataManager ()
        {
        }

        public static IList<UserTask> GetUserTasksByUser (int _userId)
        {
            // Matches tasks where the user is either the assigner or the assignee, returning an
            // empty list when neither matches.
            return NHibernateHelper.GetCurrentSession().
                CreateCriteria(typeof (UserTask)).
                Add(Restrictions.Or(
                    Restrictions.Eq("AssignedBy.Id", _userId),
                    Restrictions.Eq("AssignedTo.Id", _userId))).
                List<UserTask>();
        }
    }
}
