using System.Runtime.Serialization;
using System;

namespace aqua.Dto.ProjectPlan
{
    [Serializable]
    public class ProjectPlanDefectiveException : Exception
    {
        public ProjectPlanDefectiveException() { }

        public ProjectPlanDefectiveException(string message) : base(message) { }

        public ProjectPlanDefectiveException(string message, Exception innerException) : base(message, innerException) { }

        protected ProjectPlanDefectiveException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    }
}
