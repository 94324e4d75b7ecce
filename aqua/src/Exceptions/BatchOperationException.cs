using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using aqua.Dto;
using aqua.Dto.RightsManagement;

namespace aqua.Exceptions
{
    /// <summary>
    /// A batch operation (copy, move, new version, save of several items) could not be done for some of
    /// the items. The lists say which items failed and why; the caller reports them to the user.
    /// </summary>
    [Serializable]
    public class BatchOperationException : Exception
    {
        /// <summary>
        /// Items locked by another user, with that user.
        /// </summary>
        public IList<ObjectUserHolder> LockedObjects { get; private set; }

        /// <summary>
        /// Items the user has no permission for.
        /// </summary>
        public IList<aquaThinBaseObject> DeniedObjects { get; private set; }

        /// <summary>
        /// Items that are in the recycle bin (or gone).
        /// </summary>
        public IList<aquaThinBaseObject> RecycledObjects { get; private set; }

        /// <summary>
        /// Items that failed for any other reason.
        /// </summary>
        public IList<aquaThinBaseObject> OtherIssueObjects { get; private set; }

        /// <summary>
        /// An empty exception; the caller fills the lists and throws it if any of them holds an item.
        /// </summary>
        public BatchOperationException() : this("Batch operation failed for some objects")
        {
        }

        public BatchOperationException(string message, IList<ObjectUserHolder> lockedObjects = null,
            IList<aquaThinBaseObject> forbiddenObjects = null, IList<aquaThinBaseObject> recycledObjects = null,
            IList<aquaThinBaseObject> otherIssueObjects = null)
            : base(message)
        {
            LockedObjects = lockedObjects ?? new List<ObjectUserHolder>();
            DeniedObjects = forbiddenObjects ?? new List<aquaThinBaseObject>();
            RecycledObjects = recycledObjects ?? new List<aquaThinBaseObject>();
            OtherIssueObjects = otherIssueObjects ?? new List<aquaThinBaseObject>();
        }

        protected BatchOperationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            LockedObjects = (IList<ObjectUserHolder>)info.GetValue(nameof(LockedObjects), typeof(IList<ObjectUserHolder>));
            DeniedObjects = (IList<aquaThinBaseObject>)info.GetValue(nameof(DeniedObjects), typeof(IList<aquaThinBaseObject>));
            RecycledObjects = (IList<aquaThinBaseObject>)info.GetValue(nameof(RecycledObjects), typeof(IList<aquaThinBaseObject>));
            OtherIssueObjects = (IList<aquaThinBaseObject>)info.GetValue(nameof(OtherIssueObjects), typeof(IList<aquaThinBaseObject>));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(LockedObjects), LockedObjects);
            info.AddValue(nameof(DeniedObjects), DeniedObjects);
            info.AddValue(nameof(RecycledObjects), RecycledObjects);
            info.AddValue(nameof(OtherIssueObjects), OtherIssueObjects);
        }
    }
}
