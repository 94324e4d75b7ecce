/*
 * Exception carrying the project limit that was hit: the limit is put into the message and stored
 * in MaxNumberOfProjects, and it survives binary serialization through GetObjectData and the
 * protected constructor.
 */
using System.Runtime.Serialization;
using System;

namespace aqua.Dto.ProjectPermissions
{
    [Serializable]
    public class ProjectMaxNumberReachedException : Exception
    {
        /// <summary>
        /// These three constructors leave MaxNumberOfProjects at 0.
        /// </summary>
        public ProjectMaxNumberReachedException() { }

        public ProjectMaxNumberReachedException(string message) : base(message) { }

        public ProjectMaxNumberReachedException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// The customer has reached the maximum number of projects.
        /// </summary>
        public ProjectMaxNumberReachedException(int maxNumberOfProjects)
            : base("The maximum number of projects (" + maxNumberOfProjects + ") is reached.")
        {
            // For a limit of 5, the message reads "The maximum number of projects (5) is reached."
            MaxNumberOfProjects = maxNumberOfProjects;
        }

        protected ProjectMaxNumberReachedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the key written by GetObjectData; the two key strings must match or
            // deserialization fails.
            MaxNumberOfProjects = info.GetInt32("MaxNumberOfProjects");
        }

        public int MaxNumberOfProjects { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("MaxNumberOfProjects", MaxNumberOfProjects);
        }

    }
}
