/*
 * Exception naming the invalid project plan by its Id; the Id survives binary serialization under
 * the key nameof(ProjectPlanId).
 */
using System.Runtime.Serialization;
using System;

namespace aqua.Dto.ProjectPlan
{
    [Serializable]
    public class ProjectPlanDefectiveException : Exception
    {
        /// <summary>
        /// Constructors without an Id leave ProjectPlanId at 0.
        /// </summary>
        public ProjectPlanDefectiveException() { }

        public ProjectPlanDefectiveException(string message) : base(message) { }

        public ProjectPlanDefectiveException(string message, Exception innerException) : base(message, innerException) { }

        public ProjectPlanDefectiveException(string message, int projectPlanId) : base(message)
        {
            ProjectPlanId = projectPlanId;
        }

        protected ProjectPlanDefectiveException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one written in GetObjectData.
            ProjectPlanId = info.GetInt32(nameof(ProjectPlanId));
        }

        /// <summary>
        /// The project plan that became invalid.
        /// </summary>
        public int ProjectPlanId { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ProjectPlanId), ProjectPlanId);
        }

    }
}
