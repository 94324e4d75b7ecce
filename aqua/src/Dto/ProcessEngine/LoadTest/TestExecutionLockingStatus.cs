/*
 * Tells whether a test job execution is locked for editing and by whom. The constructor that takes
 * an execution copies only its Id, so the lock fields stay false, zero or default until they are
 * set.
 */
using System;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.ProcessEngine.LoadTest
{
    [Serializable]
    public class TestExecutionLockingStatus
    {
        public TestExecutionLockingStatus() { }

        public TestExecutionLockingStatus(TestJobExecution _testJobExecution)
        {
            TestJobExecutionId = _testJobExecution.Id;
        }

        public virtual int TestJobExecutionId { get; set; }
        public virtual bool LockedForEdit { get; set; }
        public virtual int LockingUserId { get; set; }
        public virtual string LockingUserFullName { get; set; }
        public virtual DateTime LockingDate { get; set; }
    }
}
