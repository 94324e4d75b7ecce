/*
 * Exception that carries the user, project, folder and role of a rejected assignment as well as
 * its message; GetObjectData and the serialization constructor write and read these four values
 * under their property names as keys, so the two must stay in step.
 */
using System;
using System.Runtime.Serialization;

namespace aqua.ExternalProjectConfig
{
    /// <summary>
    /// A user's assignment to a project (folder) with a role is not valid.
    /// </summary>
    [Serializable]
    public class InvalidProjectAssignmentException : Exception
    {
        public int UserId { get; private set; }

        public int ProjectId { get; private set; }

        public int FolderId { get; private set; }

        public string RoleName { get; private set; }

        public InvalidProjectAssignmentException(int _userId, int _projectId, int _folderId, string _roleName, string _message)
            : base(_message)
        {
            UserId = _userId;
            ProjectId = _projectId;
            FolderId = _folderId;
            RoleName = _roleName;
        }

        protected InvalidProjectAssignmentException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads by the same keys GetObjectData writes; a missing key makes GetInt32 or
            // GetString throw a SerializationException.
            UserId = info.GetInt32(nameof(UserId));
            ProjectId = info.GetInt32(nameof(ProjectId));
            FolderId = info.GetInt32(nameof(FolderId));
            RoleName = info.GetString(nameof(RoleName));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call stores the message and other Exception data first; without it the
            // deserialized exception would lose them.
            base.GetObjectData(info, context);
            info.AddValue(nameof(UserId), UserId);
            info.AddValue(nameof(ProjectId), ProjectId);
            info.AddValue(nameof(FolderId), FolderId);
            info.AddValue(nameof(RoleName), RoleName);
        }
    }
}
