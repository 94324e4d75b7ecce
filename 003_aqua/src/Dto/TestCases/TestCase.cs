using System;
using NHibernate.Proxy;


namespace aqua.Dto.TestCases
{
    [Serializable]
    public class TestCaseLazyLoadProxy : TestCase, aqua.LazyLoadSupport.ILazyLoadProxy, INHibernateProxy
    {
        /// <summary>
        /// Has a public setter so NHibernate can attach the initializer that loads the test case on
        /// first access.
        /// </summary>
        public ILazyInitializer HibernateLazyInitializer { get; set; }
    }

    [Serializable]
    public class TestCaseExecutionDefaultsLazyLoadProxy : TestCaseExecutionDefaults, aqua.LazyLoadSupport.ILazyLoadProxy, INHibernateProxy
    {


        public ILazyInitializer HibernateLazyInitializer { get; set; }
    }

    [Serializable]
    public class TestCaseLastExecutionInfo
    {

        /// <summary>
        /// Default instances get today's date at midnight and a NotRun status; both constructors
        /// that take values overwrite these, including with a null date.
        /// </summary>
        public DateTime? LastExecutionDate { get; set; } = DateTime.Today;
        public TestCaseRunStatus LastExecutionStatus { get; set; } = TestCaseRunStatus.NotRun;

        #region Constructors
        public TestCaseLastExecutionInfo()
        {
        }
        /// <summary>
        /// Copies the test case's last-run fields but not LastExecutionAttachedLabels, which stays
        /// null. A null test case throws NullReferenceException.
        /// </summary>
        public TestCaseLastExecutionInfo(TestCase _tc)
        {
            TestCaseId = _tc.Id;
            this.LastExecutionDate = _tc.LastExecutionDate;
            this.LastExecutionStatus = _tc.LastExecutionStatus;
            this.LastExecutionHasAttachment = _tc.LastExecutionHasAttachment;
            this.LastExecutionIsFinalized = _tc.LastExecutionIsFinalized;
            this.LastExecutionId = _tc.LastExecutionId;
            this.ExecutionHistory = _tc.ExecutionHistory;
            this.LastExecutionTestedVersion = _tc.LastExecutionTestedVersion;
        }
        /// <summary>
        /// Sets no TestCaseId, so it stays 0 until assigned, and leaves LastExecutionAttachedLabels
        /// null.
        /// </summary>
        public TestCaseLastExecutionInfo(DateTime? _LastExecutionDate, TestCaseRunStatus _LastExecutionStatus, bool _LastExecutionHasAttachment, bool _LastExecutionIsFinalized, int _LastExecutionId, string _ExecutionHistory, string _LastExecutionTestedVersion)
        {
            this.LastExecutionDate = _LastExecutionDate;
            this.LastExecutionStatus = _LastExecutionStatus;
            this.LastExecutionHasAttachment = _LastExecutionHasAttachment;
            this.LastExecutionIsFinalized = _LastExecutionIsFinalized;
            this.LastExecutionId = _LastExecutionId;
            this.ExecutionHistory = _ExecutionHistory;
            this.LastExecutionTestedVersion = _LastExecutionTestedVersion;
        }
        #endregion
        public int TestCaseId { get; set; }
        public bool LastExecutionHasAttachment { get; set; }
        public bool LastExecutionIsFinalized { get; set; }
        public int LastExecutionId { get; set; }
        public string LastExecutionTestedVersion { get; set; }
        public string ExecutionHistory { get; set; }
        /// <summary>
        /// Only set by assigning it directly; neither constructor fills it.
        /// </summary>
        public string LastExecutionAttachedLabels { get; set; }
    }
}
