using System;
using System.Reflection;
using System.Runtime.Remoting;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DI;
using aqua.Dto;
using aqua.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// The rules of exclusive edit locks (GenericLockingManager): an object locked by another user
    /// cannot be taken into edit mode, and saving needs a lock that still exists.
    /// </summary>
    [Collection(ServiceLocatorCollection.Name)]
    public class LockRulesTest
    {
        private const int ExecutionId = 42;
        private TestJobExecutionLock _existingLock;

        public LockRulesTest()
        {
            var owner = new User { Id = 7 };
            // The lock owner is read back with a criteria query (with a fetch of the picture).
            var criteria = new CastableCriteriaFake((m, a) => m.Name == "UniqueResult" && m.ReturnType == typeof(User) ? owner : null);
            var session = new InterfaceFake<ISession>((m, a) =>
            {
                if (m.Name == "Get" && m.ReturnType == typeof(TestJobExecutionLock)) return _existingLock;
                if (m.Name == "Get" && m.ReturnType == typeof(User)) return owner;
                if (m.Name == "CreateCriteria") return criteria.Instance;
                return null;
            });
            var helper = new InterfaceFake<INHibernateHelper>((m, a) => m.Name == "GetCurrentSession" ? session.Instance : null);
            var services = new ServiceCollection();
            services.AddSingleton(helper.Instance);
            services.AddSingleton(new InterfaceFake<ISessionScopeProvider>().Instance);
            ServiceLocator.SetServiceProvider(services.BuildServiceProvider());
        }

        /// <summary>
        /// A criteria stand-in that may also be used as the criteria's other interfaces.
        /// </summary>
        private class CastableCriteriaFake : InterfaceFake<ICriteria>, IRemotingTypeInfo
        {
            public CastableCriteriaFake(Func<MethodInfo, object[], object> handler) : base(handler)
            {
            }

            public string TypeName { get; set; } = typeof(ICriteria).FullName;

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInterface;
            }
        }

        [Fact]
        public void ObjectLockedByAnotherUserIsRefused()
        {
            _existingLock = new TestJobExecutionLock(new User { Id = 7 }, "session-of-7", ExecutionId, DateTime.Now, DateTime.Now);

            var e = Assert.Throws<ObjectLockedException>(() => new TestJobExecutionLockingManager().StartEditMode(ExecutionId, "session-of-8", 8));

            Assert.Equal(ExecutionId, e.LockedObjectId);
            Assert.Equal(7, e.LockingUser.Id);
        }

        [Fact]
        public void SavingWithoutLockFailsAsExpired()
        {
            _existingLock = null;

            Assert.Throws<ObjectLockExpiredException>(() => new TestJobExecutionLockingManager().CheckEditMode(ExecutionId, "session-of-8", 8));
        }

        [Fact]
        public void FinishingAnotherUsersLockIsRefused()
        {
            _existingLock = new TestJobExecutionLock(new User { Id = 7 }, "session-of-7", ExecutionId, DateTime.Now, DateTime.Now);

            Assert.Throws<ObjectLockedException>(() => new TestJobExecutionLockingManager().FinishEditMode(ExecutionId, "session-of-8", 8));
        }
    }

    /// <summary>
    /// Tests that replace the application's service provider run one after the other.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ServiceLocatorCollection
    {
        public const string Name = "ServiceLocator";
    }
}
