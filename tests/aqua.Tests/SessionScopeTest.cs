/*
 * Tests the NHibernate session scopes using InterfaceFake objects for the customer database
 * manager, the session provider, each session and each transaction. Each InterfaceFake records
 * every call by member name with its arguments. The provider hands out a new session on each
 * CreateSession, and each session's BeginTransaction returns its own transaction, so _sessions and
 * _transactions count what a scope opened. Tests compare the recorded call names and the order in
 * which the recording commands append to a shared list.
 */
using System.Collections.Generic;
using System.Linq;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.Exceptions;
using NHibernate;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// The rules of the session scopes every job and service call runs in: one scope per call
    /// context, read-only scopes never write, a read-write scope commits and then runs its
    /// after-commit commands by priority, and a scope disposed without commit rolls back.
    /// </summary>
    public class SessionScopeTest
    {
        private readonly NHibernateCallContextHelper _callContextHelper;
        private readonly List<InterfaceFake<ISession>> _sessions = new List<InterfaceFake<ISession>>();
        private readonly List<InterfaceFake<ITransaction>> _transactions = new List<InterfaceFake<ITransaction>>();
        private readonly INHibernateSessionProvider _sessionProvider;
        /// <summary>
        /// Set by Commit on any transaction of this test and reported back through WasCommitted;
        /// xUnit makes a new instance per test, so it starts false each time.
        /// </summary>
        private bool _committed;

        public SessionScopeTest()
        {
            // Only the CustomerIdInCallContext getter answers, with customer 1; every other member
            // returns null.
            var customers = new InterfaceFake<ICustomerDatabaseManager>((m, a) => m.Name == "get_CustomerIdInCallContext" ? (object)1 : null);
            _callContextHelper = new NHibernateCallContextHelper(customers.Instance);
            // Clears any scope left in the call context so each test starts with none.
            _callContextHelper.RemoveSessionScope();
            _sessionProvider = new InterfaceFake<INHibernateSessionProvider>((m, a) => m.Name == "CreateSession" ? CreateSession() : null).Instance;
        }

        private ISession CreateSession()
        {
            var transaction = new InterfaceFake<ITransaction>((m, a) =>
            {
                if (m.Name == "Commit") _committed = true;
                return m.Name == "get_WasCommitted" ? (object)_committed : null;
            });
            _transactions.Add(transaction);
            var session = new InterfaceFake<ISession>((m, a) => m.Name == "BeginTransaction" ? transaction.Instance : null);
            _sessions.Add(session);
            return session.Instance;
        }

        private static List<string> Calls<T>(InterfaceFake<T> fake) where T : class
        {
            // Call keys are member names, with property accessors recorded under their get_ and
            // set_ names.
            return fake.Calls.Select(c => c.Key).ToList();
        }

        [Fact]
        public void ReadOnlyScopeOpensReadOnlyManualFlushTransaction()
        {
            using (var scope = new ReadOnlySessionScope(_callContextHelper, _sessionProvider))
            {
                Assert.Same(scope, _callContextHelper.GetSessionScope());
                var session = _sessions.Single();
                // The session is set read-only and to manual flush before its transaction begins;
                // the next two asserts check the values passed.
                Assert.Equal(new[] { "set_DefaultReadOnly", "set_FlushMode", "BeginTransaction" }, Calls(session));
                Assert.Equal(true, session.Calls[0].Value[0]);
                Assert.Equal(FlushMode.Manual, session.Calls[1].Value[0]);
            }

            // Disposing the scope clears it from the call context and disposes the transaction and
            // the session without committing.
            Assert.Null(_callContextHelper.GetSessionScope());
            Assert.Contains("Dispose", Calls(_transactions.Single()));
            Assert.Contains("Dispose", Calls(_sessions.Single()));
            Assert.DoesNotContain("Commit", Calls(_transactions.Single()));
        }

        [Fact]
        public void NoScopeInsideAnotherScope()
        {
            using (var outer = new ReadWriteSessionScope(_callContextHelper, _sessionProvider))
            {
                // While a scope is open, opening either kind throws DataAccessException, and the
                // single session shows that the refused scopes opened none.
                Assert.Throws<DataAccessException>(() => new ReadOnlySessionScope(_callContextHelper, _sessionProvider));
                Assert.Throws<DataAccessException>(() => new ReadWriteSessionScope(_callContextHelper, _sessionProvider));
                Assert.Same(outer, _callContextHelper.GetSessionScope());
                Assert.Single(_sessions);
            }

            // Once the outer scope is closed a new one can open.
            using (new ReadOnlySessionScope(_callContextHelper, _sessionProvider))
            {
                Assert.Equal(2, _sessions.Count);
            }
        }

        [Fact]
        public void CommitRunsCommitCommandsThenAfterCommitCommandsByPriority()
        {
            var order = new List<string>();
            using (var scope = new ReadWriteSessionScope(_callContextHelper, _sessionProvider))
            {
                // Registered with low priority first; the expected order below shows that higher
                // priority runs first.
                scope.RegisterAfterCommitCommand(new RecordingCommitCommand(order, "low", 1));
                scope.RegisterAfterCommitCommand(new RecordingCommitCommand(order, "high", 10));
                scope.RegisterAfterRollbackCommand(new RecordingRollbackCommand(order));

                scope.Commit();

                // Commit already clears the scope from the call context, before the using block
                // disposes it.
                Assert.Null(_callContextHelper.GetSessionScope());
            }

            // The rollback command never ran, since the scope committed.
            Assert.Equal(new[] { "high", "low" }, order);
            var transactionCalls = Calls(_transactions.Single());
            // The transaction is committed before it is disposed.
            Assert.True(transactionCalls.IndexOf("Commit") < transactionCalls.IndexOf("Dispose"));
        }

        [Fact]
        public void DisposeWithoutCommitRunsAfterRollbackCommands()
        {
            var order = new List<string>();
            using (var scope = new ReadWriteSessionScope(_callContextHelper, _sessionProvider))
            {
                scope.RegisterAfterCommitCommand(new RecordingCommitCommand(order, "commit", 0));
                scope.RegisterAfterRollbackCommand(new RecordingRollbackCommand(order));
            }

            // Without Commit, dispose runs only the after-rollback command; the after-commit
            // command adds nothing.
            Assert.Equal(new[] { "rollback" }, order);
            Assert.DoesNotContain("Commit", Calls(_transactions.Single()));
            Assert.Null(_callContextHelper.GetSessionScope());
        }

        /// <summary>
        /// Appends its name to the shared list when executed, so the list records run order; the
        /// test chooses the priority.
        /// </summary>
        private class RecordingCommitCommand : IAfterCommitCommand
        {
            private readonly List<string> _order;
            private readonly string _name;

            public RecordingCommitCommand(List<string> order, string name, int priority)
            {
                _order = order;
                _name = name;
                Priority = priority;
            }

            public int Priority { get; private set; }

            public void Execute()
            {
                _order.Add(_name);
            }

            public string Dump()
            {
                return "RecordingCommitCommand " + _name;
            }

            public bool Overrides(IAfterTransactionCommand other)
            {
                return false;
            }
        }

        /// <summary>
        /// Always writes rollback to the shared list, with priority 0.
        /// </summary>
        private class RecordingRollbackCommand : IAfterRollbackCommand
        {
            private readonly List<string> _order;

            public RecordingRollbackCommand(List<string> order)
            {
                _order = order;
            }

            public int Priority
            {
                get { return 0; }
            }

            public void Execute()
            {
                _order.Add("rollback");
            }

            public string Dump()
            {
                return "RecordingRollbackCommand";
            }

            public bool Overrides(IAfterTransactionCommand other)
            {
                return false;
            }
        }
    }
}
