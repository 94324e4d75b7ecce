/*
 * Persists operation log entries through the current NHibernate session, and searches one
 * customer's entries with optional filters, newest first, returning a page plus a count.
 * SaveOperationLog is both a static method and an explicit interface implementation that forwards
 * to it, so callers with or without an instance reach the same code. The nested resolvers say
 * which user performed an operation: one reads the user from the logical call context, the other
 * returns a fixed id given at construction.
 */
using aqua.DataAccess;
using aqua.Dto.Log;
using aqua.Dto.Security;
using NHibernate.Criterion;
using System.Runtime.Remoting.Messaging;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerOperationLogManager : IServerOperationLogManager
    {
        /// <summary>
        /// Shared, replaceable resolver for the acting user. It defaults to the call-context
        /// reader, and assigning another resolver changes the result for every caller that reads
        /// this field.
        /// </summary>
        public static IOperationLogUserResolver LogUserResolver = new ServerSideOperationLogUserResolver();

        public static OperationLog SaveOperationLog(OperationLog log)
        {
            // SaveOrUpdate inserts or updates depending on whether the session already treats the
            // entity as persistent; the passed instance itself is returned.
            NHibernateHelper.GetCurrentSession().SaveOrUpdate(log);
            return log;
        }

        OperationLog IServerOperationLogManager.SaveOperationLog(OperationLog log)
        {
            return SaveOperationLog(log);
        }

        public static OperationLogSearchResponse SearchOperationLogs(int customerId, OperationLogSearchRequest searchRequest)
        {
            var sqlQuery = NHibernateHelper.GetCurrentSession().QueryOver<OperationLog>()
                .Where(log => log.CustomerId == customerId);

            // Without a ProjectId, only entries whose ProjectId is null match, so a search never
            // mixes customer-level and project-level entries.
            if (searchRequest.ProjectId.HasValue)
            {
                sqlQuery = sqlQuery.Where(log => log.ProjectId == searchRequest.ProjectId.Value);
            }
            else
            {
                sqlQuery = sqlQuery.Where(Restrictions.On<OperationLog>(log => log.ProjectId).IsNull);
            }

            if (searchRequest.FolderId.HasValue)
            {
                sqlQuery = sqlQuery.Where(log => log.FolderId == searchRequest.FolderId);
            }

            // FolderPath matches as a substring anywhere in the stored path, while Category below
            // matches only as a prefix; both date bounds are inclusive.
            if (searchRequest.FolderPath != null)
            {
                sqlQuery = sqlQuery.Where(Restrictions.On<OperationLog>(log => log.FolderPath).IsLike(searchRequest.FolderPath, MatchMode.Anywhere));
            }

            if (searchRequest.OperationUserId.HasValue)
            {
                sqlQuery = sqlQuery.Where(log => log.OperationUserId == searchRequest.OperationUserId);
            }

            if (searchRequest.DateFromUTC.HasValue)
            {
                sqlQuery = sqlQuery.Where(log => log.OperationDateUTC >= searchRequest.DateFromUTC);
            }

            if (searchRequest.DateToUTC.HasValue)
            {
                sqlQuery = sqlQuery.Where(log => log.OperationDateUTC <= searchRequest.DateToUTC);
            }

            if (searchRequest.Category != null)
            {
                sqlQuery = sqlQuery.Where(Restrictions.On<OperationLog>(log => log.Category).IsLike(searchRequest.Category, MatchMode.Start));
            }

            sqlQuery = sqlQuery.OrderBy(log => log.OperationDateUTC).Desc;

            // Skip and Take change this QueryOver in place, so their results need not be
            // reassigned.
            if (searchRequest.FirstResults.HasValue)
            {
                sqlQuery.Skip(searchRequest.FirstResults.Value);
            }

            if (searchRequest.MaxResults.HasValue)
            {
                sqlQuery.Take(searchRequest.MaxResults.Value);
            }

            // The total comes from a row-count projection built on a clone, so the original query
            // keeps its ordering and paging for the List call. The search takes two database round
            // trips.
            var countQuery = sqlQuery.Clone().ToRowCountQuery();
            int totalResults = countQuery.SingleOrDefault<int>();
            var logs = sqlQuery.List();

            return new OperationLogSearchResponse
            {
                Entries = logs,
                Count = totalResults,
                FirstResults = searchRequest.FirstResults,
                MaxResults = searchRequest.MaxResults
            };
        }

        public class ServerSideOperationLogUserResolver : IOperationLogUserResolver
        {
            public int? GetUserId()
            {
                // Returns null when nothing was stored in the call context under this key.
                var sessionData = (LogicalCallContextData)CallContext.GetData("aquaSessionData");

                if (sessionData != null)
                {
                    return sessionData.UserId;
                }

                return null;
            }
        }

        public class StaticOperationLogUserResolver : IOperationLogUserResolver
        {
            private int _UserId;

            public StaticOperationLogUserResolver(int userId)
            {
                this._UserId = userId;
            }

            public int? GetUserId()
            {
                return _UserId;
            }
        }

    }
}
