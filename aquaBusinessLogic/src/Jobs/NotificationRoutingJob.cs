/*
 * Handles one queued notification task per run. The task is routed into concrete notifications,
 * which are saved. Its object's notification rules are removed when the task asks for it, and the
 * task is then deleted, all within one read-write session scope. Failures in routing or rule
 * removal are logged and swallowed, so the task is still deleted and the scope committed. The
 * method returns false after handling a task so another run follows, and true once the queue is
 * empty.
 */
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using System;
using aqua.BusinessLogic.ServerSide.Notification;
using Quartz;
using System.Linq;
using aqua.DataAccess;
using aqua.Utils;
using Microsoft.Extensions.Logging;

namespace aqua.BusinessLogic.Jobs
{
    internal class NotificationRoutingJob : CustomerJobBase
    {
        private readonly ILogger<NotificationRoutingJob> _logger;
        
        public NotificationRoutingJob(
            IMultiCustomerDatabaseIterator databaseIterator,
            ILogger<NotificationRoutingJob> logger)
            : base(databaseIterator, logger)
        {
            _logger = logger;
        }

        protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
        {
            using var scope = new ReadWriteSessionScope();
            // Ordering by Id ascending and taking one row yields the task with the lowest Id.
            var task = scope.Session.QueryOver<NotificationTask>()
                .OrderBy(t => t.Id).Asc
                .Take(1)
                .SingleOrDefault();
            
            if (task is null)
            {
                return true; // OK, finished
            }
            
            _logger.LogDebug("Going to route notifications for task {TaskId}: {EventType} {BaseObjectId}", task.Id, task.NotificationEventType, task.ObjectId);
            
            try
            {
                var router = new NotificationRouter();
                router.Initialize(task);
                var notifications = router.GetNotifications();
                
                NotificationDataManager.SaveNotifications(notifications);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Exception while routing notifications");
            }

            try
            {
                // Rules are removed only for base-object and project-plan event types; for any
                // other type, the DeleteRules flag has no effect here.
                if (task.Data.DeleteRules)
                {
                    if (NotificationEventTypesHelper.IsForBaseObject(task.NotificationEventType))
                    {
                        NotificationDataManager.RemoveObjectNotificationRules(task.ObjectId, Dto.Notification.ItemNotificationScope.BaseObject);
                    }
                    else if (NotificationEventTypesHelper.IsForProjectPlan(task.NotificationEventType))
                    {
                        NotificationDataManager.RemoveObjectNotificationRules(task.ObjectId, Dto.Notification.ItemNotificationScope.ProjectPlan);
                    }
                }
                
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Exception while deleting notification rules");
            }
            
            // Deleted whether or not routing succeeded, so a task that failed routing is not tried
            // again.
            scope.Session.Delete(task);       
            
            scope.Commit();
            
            return false; // only finished notifications, keep on running
        }
    }
}
