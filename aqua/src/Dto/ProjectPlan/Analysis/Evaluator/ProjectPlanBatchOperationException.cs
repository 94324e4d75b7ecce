/*
 * Exception reporting the outcome of a batch change on project plans, split into three lists:
 * plans locked by a user, plans denied to the caller and plans with other problems. The lists
 * travel through binary serialization: GetObjectData stores each one under its property name, and
 * the protected constructor reads them back with the same keys and types.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

namespace aqua.Dto.ProjectPlan.Analysis.Evaluator
{
    [Serializable]
    public class ProjectPlanBatchOperationException : Exception
    {

        /// <summary>
        /// The message-only constructors leave all three lists null, so readers must check for null
        /// before iterating.
        /// </summary>
        public ProjectPlanBatchOperationException() { }

        public ProjectPlanBatchOperationException(string _message) : base(_message) { }

        public ProjectPlanBatchOperationException(string _message, Exception _innerException) : base(_message, _innerException) { }

        protected ProjectPlanBatchOperationException(SerializationInfo _info, StreamingContext _context) : base(_info, _context)
        {
            // The casts and types must match what GetObjectData stored; a stored null list comes
            // back null.
            LockedPlans = (List<ProjectPlanWithUser>)_info.GetValue(nameof(LockedPlans), typeof(List<ProjectPlanWithUser>));
            DeniedPlans = (List<ProjectPlan>)_info.GetValue(nameof(DeniedPlans), typeof(List<ProjectPlan>));
            OtherIssuePlans = (List<ProjectPlan>)_info.GetValue(nameof(OtherIssuePlans), typeof(List<ProjectPlan>));
        }

        public override void GetObjectData(SerializationInfo _info, StreamingContext _context)
        {
            base.GetObjectData(_info, _context);
            _info.AddValue(nameof(LockedPlans), LockedPlans);
            _info.AddValue(nameof(DeniedPlans), DeniedPlans);
            _info.AddValue(nameof(OtherIssuePlans), OtherIssuePlans);
        }

        /// <summary>
        /// The lists are kept as given, not copied, so later changes to them show in the exception.
        /// </summary>
        public ProjectPlanBatchOperationException(string _message, List<ProjectPlanWithUser> _lockedPlans, List<ProjectPlan> _deniedPlans, List<ProjectPlan> _otherIssuePlans)
            : base(_message)
        {
            LockedPlans = _lockedPlans;
            DeniedPlans = _deniedPlans;
            OtherIssuePlans = _otherIssuePlans;
        }

        /// <summary>Plans locked by another user.</summary>
        public List<ProjectPlanWithUser> LockedPlans { get; private set; }
        /// <summary>Plans the user may not change.</summary>
        public List<ProjectPlan> DeniedPlans { get; private set; }
        /// <summary>Plans with another problem (e.g. in the recycle bin, other project).</summary>
        public List<ProjectPlan> OtherIssuePlans { get; private set; }
    }
}
