using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// A role of a user in a project folder (folder 0: the whole project).
    /// </summary>
    [Serializable]
    public class ProjectUserAssignment : aquaElement
    {
        public ProjectUserAssignment()
        {
        }

        public ProjectUserAssignment(int _projectId, int _folderId, User _user, Role _role)
        {
            ProjectId = _projectId;
            FolderId = _folderId;
            User = _user;
            Role = _role;
        }

        public virtual int Id { get; set; }

        public virtual int ProjectId { get; set; }

        public virtual int FolderId { get; set; }

        public virtual User User { get; set; }

        public virtual Role Role { get; set; }
    }
}
