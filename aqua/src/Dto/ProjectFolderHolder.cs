using System;

namespace aqua.Dto
{
    /// <summary>
    /// A location: project and folder (folder 0: the project root).
    /// </summary>
    [Serializable]
    public class ProjectFolderHolder
    {
        public ProjectFolderHolder()
        {
        }

        public ProjectFolderHolder(int _projectId, int _folderId)
        {
            ProjectId = _projectId;
            FolderId = _folderId;
        }

        public virtual int ProjectId { get; set; }

        public virtual int FolderId { get; set; }
    }
}
