/*
 * Sends waiting notifications in batches through a notifier from the factory. Each notification
 * that is sent is deleted; each failure is rescheduled with a growing delay until the retry table
 * runs out. When email notification is inactive, or nothing is waiting, the method returns true.
 * After a batch it returns false so another batch follows. The finally block disconnects the
 * notifier on every exit from the try block, including the early return, and the using statement
 * disposes it afterwards.
 */
using System;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using log4net;
using log4net.Util;
using aqua.Utils.Extensions;
using Quartz;
using Microsoft.Extensions.Logging;
using aqua.BusinessLogic.ServerSide.Notification;
using aqua.DataAccess;

namespace aqua.BusinessLogic.Jobs
{
    internal class NotificationSendingJob : CustomerJobBase
    {
        /// <summary>
        /// Delay in seconds, looked up with RetryCount after it has been incremented. The first
        /// failure gives RetryCount 1 and a 60 s wait, the second gives 300 s. Once RetryCount
        /// reaches 10, the table length, the notification is deleted instead.
        /// </summary>
        private static readonly int[] _emailDelaySecondsOnRetry =
            {15, 60, 300, 900, 3600, 14400, 43200, 82800, 82800, 82800};

        private readonly ILogger<NotificationSendingJob> _logger;
        private readonly INotifierFactory _notifierFactory;
        private readonly EmailNotifierConfig _emailNotifierConfig;
        
        public NotificationSendingJob(
            IMultiCustomerDatabaseIterator databaseIterator,
            ILogger<NotificationSendingJob> logger,
            INotifierFactory notifierFactory,
            EmailNotifierConfig emailNotifierConfig)
            : base(databaseIterator, logger)
        {
            _logger = logger;
            _notifierFactory = notifierFactory;
            _emailNotifierConfig = emailNotifierConfig;
        }
        
        protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
        {
            if (!_emailNotifierConfig.IsActive)
            {
                return true;
            }
            
            using var notifier = _notifierFactory.CreateNotifier();

            try
            {
                using var scope = new ReadWriteSessionScope();
                // At most BatchSize notifications are taken in one run.
                var nextNotifications = NotificationDataManager.GetWaitingNotifications(_emailNotifierConfig.BatchSize);
                
                if (nextNotifications.IsNullOrEmpty())
                {
                    return true; // OK, nothing to send, we are done
                }
                
                notifier.Connect();

                foreach (var notification in nextNotifications)
                {
                    if (notifier.Notify(notification))
                    {
                        scope.Session.Delete(notification);
                    }
                    else
                    {   
                        notification.RetryCount++;
                        if (notification.RetryCount < _emailDelaySecondsOnRetry.Length)
                        {
                            notification.ValidFrom =
                                DateTime.Now.AddSeconds(_emailDelaySecondsOnRetry[notification.RetryCount]);
                            _logger.LogWarning("Processing of notification {NotificationId} failed (number of attempts: {RetryCount}). Next planned retry: {NextRetry}", notification.Id, notification.RetryCount, notification.ValidFrom);
                            scope.SaveOrUpdate(notification);
                        }
                        else
                        {
                            _logger.LogWarning("Processing of notification {NotificationId} (\"{Subject}\" to user {Recipient}) failed (number of attempts: {RetryCount}). Notification will be deleted", notification.Id, notification.Subject, notification.Recipient, notification.RetryCount);
                            scope.Session.Delete(notification);
                        }
                    }
                }

                // Commit is reached only if the whole batch was handled without an exception.
                scope.Commit();
            }
            finally
            {
                notifier.Disconnect();
            }

            return false; // not finished, run again
        }
    }
}
