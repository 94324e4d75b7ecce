using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
    /// <summary>
    /// Progress of a batch update together with the issues of the items that failed.
    /// </summary>
    [Serializable]
    public class BatchItemUpdateLongRunningTaskInfo : LongRunningTaskInfo
    {
        private readonly List<Failure> _Failures = new List<Failure>();

        public BatchItemUpdateLongRunningTaskInfo(string _guid, LongRunningTaskType _taskType)
            : base(_guid, _taskType)
        {
        }

        /// <summary>
        /// Records an issue of an item; an item can have several.
        /// </summary>
        public void RegisterFailure(ObjectType _objectType, int _itemId, BatchItemUpdateLongRunningTaskIssueType _issueType, BatchItemUpdateIssueDetails _details)
        {
            lock (_Failures)
            {
                _Failures.Add(new Failure(_objectType, _itemId, _issueType, _details));
            }
        }

        /// <summary>
        /// The issues recorded so far, in the order they occurred.
        /// </summary>
        public IList<Failure> Failures
        {
            get
            {
                lock (_Failures)
                {
                    return _Failures.ToList();
                }
            }
        }

        /// <summary>
        /// One issue of one item.
        /// </summary>
        [Serializable]
        public class Failure
        {
            public Failure(ObjectType _objectType, int _itemId, BatchItemUpdateLongRunningTaskIssueType _issueType, BatchItemUpdateIssueDetails _details)
            {
                ObjectType = _objectType;
                ItemId = _itemId;
                IssueType = _issueType;
                Details = _details;
            }

            public ObjectType ObjectType { get; private set; }

            public int ItemId { get; private set; }

            public BatchItemUpdateLongRunningTaskIssueType IssueType { get; private set; }

            public BatchItemUpdateIssueDetails Details { get; private set; }
        }
    }
}
