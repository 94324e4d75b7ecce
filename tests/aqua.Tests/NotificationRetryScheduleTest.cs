/*
 * Runs NotificationSendingJob once per case against a notifier whose Notify always returns false.
 * It then checks whether the job reschedules or deletes the waiting notification. The constructor
 * installs a service provider whose sessions return _waiting for every generic criteria List call
 * and record each Delete in _deleted. Probe reaches the job's protected ExecuteInternal. Each test
 * fills _waiting, runs the job, and then reads RetryCount and ValidFrom on the same Notification
 * object it put in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic.Jobs;
using aqua.BusinessLogic.ServerSide.Notification;
using aqua.DataAccess;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.DI;
using aqua.Dto.Notification;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using NHibernate;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// When an e-mail notification cannot be sent, NotificationSendingJob tries again after
    /// 1 min, 5 min, 15 min, 1 h, 4 h, 12 h and then 23 h; the 10th failure drops it.
    /// </summary>
    [Collection(ServiceLocatorCollection.Name)]
    public class NotificationRetryScheduleTest
    {
        /// <summary>
        /// Every send fails, so each run takes the job's failure path.
        /// </summary>
        private class FailingNotifier : INotifier
        {
            public void Connect() { }
            public bool Notify(Notification notification) { return false; }
            public void Disconnect() { }
            public void Dispose() { }
        }

        /// <summary>
        /// Subclassed only to call ExecuteInternal. The multi-customer iterator is given no
        /// handler.
        /// </summary>
        private class Probe : NotificationSendingJob
        {
            public Probe(INotifierFactory factory, EmailNotifierConfig config)
                : base(new InterfaceFake<IMultiCustomerDatabaseIterator>().Instance, NullLogger<NotificationSendingJob>.Instance, factory, config)
            {
            }

            public bool Run()
            {
                // The bool result is ignored by RunOnceWithFailingSmtp.
                return ExecuteInternal(1, null);
            }
        }

        private readonly List<Notification> _waiting = new List<Notification>();
        private readonly List<object> _deleted = new List<object>();

        public NotificationRetryScheduleTest()
        {
            // Returns the live _waiting list itself, so whatever a test puts there before the run
            // is what the job reads.
            var criteria = new InterfaceFake<ICriteria>((m, a) => m.Name == "List" && m.IsGenericMethod ? _waiting : null);
            var transaction = new InterfaceFake<ITransaction>();
            var session = new InterfaceFake<ISession>((m, a) =>
            {
                if (m.Name == "CreateCriteria") return criteria.Instance;
                if (m.Name == "BeginTransaction") return transaction.Instance;
                // Deletes are only recorded, and the handler still returns null for them.
                if (m.Name == "Delete") _deleted.Add(a[0]);
                return null;
            });
            // The call context reports customer id 1 whenever CustomerIdInCallContext is read.
            var customers = new InterfaceFake<ICustomerDatabaseManager>((m, a) => m.Name == "get_CustomerIdInCallContext" ? (object)1 : null);
            var callContext = new NHibernateCallContextHelper(customers.Instance);
            // Starts each case with no session scope in the call context.
            callContext.RemoveSessionScope();
            var services = new ServiceCollection();
            services.AddSingleton<INHibernateCallContextHelper>(callContext);
            services.AddSingleton(new InterfaceFake<INHibernateSessionProvider>((m, a) => m.Name == "CreateSession" ? session.Instance : null).Instance);
            services.AddSingleton(new InterfaceFake<INHibernateHelper>((m, a) => m.Name == "GetCurrentSession" ? session.Instance : null).Instance);
            // Replaces the process-wide provider. The ServiceLocator collection keeps these tests
            // from running in parallel with others that replace it too.
            ServiceLocator.SetServiceProvider(services.BuildServiceProvider());
        }

        private void RunOnceWithFailingSmtp()
        {
            var config = new EmailNotifierConfig { HostName = "smtp.invalid", BatchSize = 10 };
            var factory = new InterfaceFake<INotifierFactory>((m, a) => m.Name == "CreateNotifier" ? new FailingNotifier() : null);
            new Probe(factory.Instance, config).Run();
        }

        [Fact]
        public void FailedSendingIsRetriedAfterGrowingDelays()
        {
            // The expected delay after failure number attempt+1: 1 min, 5 min, 15 min, 1 h, 4 h
            // and 12 h, then 23 h (82800 s) for failures 7 to 9.
            var expectedDelays = new[] { 60, 300, 900, 3600, 14400, 43200, 82800, 82800, 82800 };
            for (int attempt = 0; attempt < expectedDelays.Length; attempt++)
            {
                // RetryCount = attempt stands for a notification that already failed that many
                // times. For example, attempt 3 must end with RetryCount 4 and a delay of 3600 s.
                var notification = new Notification { Id = attempt + 1, RetryCount = attempt };
                _waiting.Clear();
                _waiting.Add(notification);
                // Read before the run, so the measured delay also includes the run's own time.
                // That is why the accepted range is -1 to +5 s around the expected value.
                DateTime before = DateTime.Now;

                RunOnceWithFailingSmtp();

                Assert.Equal(attempt + 1, notification.RetryCount);
                double delay = (notification.ValidFrom - before).TotalSeconds;
                Assert.InRange(delay, expectedDelays[attempt] - 1, expectedDelays[attempt] + 5);
            }
            // Nine failures in a row never reach the drop, so nothing may have been deleted.
            Assert.Empty(_deleted);
        }

        [Fact]
        public void TenthFailureDropsTheNotification()
        {
            // Nine earlier failures make this run the tenth, which deletes the notification
            // instead of rescheduling it.
            var notification = new Notification { Id = 1, RetryCount = 9 };
            _waiting.Add(notification);

            RunOnceWithFailingSmtp();

            Assert.Same(notification, _deleted.Single());
        }
    }
}
