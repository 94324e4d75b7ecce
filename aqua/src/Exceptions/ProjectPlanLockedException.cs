using System;
using System.Runtime.Serialization;
using aqua.Dto;

namespace aqua.Exceptions
{
    /// <summary>
    /// The project plan is locked (edited) by another user.
    /// </summary>
    [Serializable]
    public class ProjectPlanLockedException : ObjectLockedException
    {
        public ProjectPlanLockedException(string message, int lockedObjectId, User lockingUser)
            : base(message, lockedObjectId, lockingUser)
        {
        }

        protected ProjectPlanLockedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
