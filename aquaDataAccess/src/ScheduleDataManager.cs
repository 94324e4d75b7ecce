/*
 * Reads scheduling data: the test scenario schedules due at a given moment, through a named query
 * fed with that moment's parts, and one scheduled job that is already valid.
 */
using System;
using System.Collections.Generic;
using aqua.Dto.TestScenarios;
using NHibernate;
using NHibernate.Criterion;

namespace aqua.DataAccess
{
    public class ScheduleDataManager
    {
        public static IList<TestScenarioSchedule> GetCurrentTestScenarioSchedules(DateTime _currentTime)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            // DayOfWeek counts Sunday as 0; this maps it to 7, so Monday is 1 and Sunday 7, e.g. a
            // Sunday passes 7, a Wednesday 3.
            int currentDayOfWeek = (int)_currentTime.DayOfWeek == 0 ? 7 : (int)_currentTime.DayOfWeek;

            IQuery query = session.GetNamedQuery("CurrentTestScenarioSchedules");
            query.SetDateTime("currentTime", _currentTime);
            query.SetInt32("currentMinute", _currentTime.Minute);
            query.SetInt32("currentHour", _currentTime.Hour);
            query.SetInt32("currentDayOfWeek", currentDayOfWeek);
            query.SetInt32("currentDayOfMonth", _currentTime.Day);
            return query.List<TestScenarioSchedule>();
        }

        public static ScheduledJob GetFirstScheduledJob()
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            // Accepts jobs whose ValidFrom has passed or is null; no ordering is set, so which
            // matching job is returned depends on the database's row order.
            IList<ScheduledJob> results = session.CreateCriteria<ScheduledJob>()
                .Add(Restrictions.Or(
                    Restrictions.Le("ValidFrom", DateTime.Now), Restrictions.IsNull("ValidFrom")))
                .SetMaxResults(1)
                .List<ScheduledJob>();
            if (results.Count > 0)
            {
                return results[0];
            }
            return null;
        }
    }
}
