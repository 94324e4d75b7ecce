using System;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
    /// <summary>
    /// One issue of one item in a batch update.
    /// </summary>
    [Serializable]
    public class BatchItemUpdateIssueDetails
    {
        public BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType _type)
        {
            Type = _type;
        }

        public BatchItemUpdateIssueDetailsType Type { get; private set; }

        public override string ToString()
        {
            return Type.ToString();
        }
    }

    /// <summary>
    /// An issue with one field (e.g. a value that could not be converted to the target project).
    /// </summary>
    [Serializable]
    public class BatchItemUpdateFieldIssueDetails : BatchItemUpdateIssueDetails
    {
        public BatchItemUpdateFieldIssueDetails(BatchItemUpdateIssueDetailsType _type, string _sourceField, string _targetField)
            : base(_type)
        {
            SourceField = _sourceField;
            TargetField = _targetField;
        }

        public string SourceField { get; private set; }

        public string TargetField { get; private set; }

        public override string ToString()
        {
            return Type + " (" + SourceField + " -> " + TargetField + ")";
        }
    }
}
