using System;

namespace aqua.ExternalProjectConfig
{
    /// <summary>
    /// The new project, and the copy job that fills it.
    /// </summary>
    [Serializable]
    public class CreateProjectResponse
    {
        public int ProjectId { get; set; }

        public int CopyJobId { get; set; }
    }
}
