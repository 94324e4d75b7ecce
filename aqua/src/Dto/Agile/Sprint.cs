using System;

namespace aqua.Dto.Agile
{
    /// <summary>
    /// A sprint of a project; items are planned into it.
    /// </summary>
    [Serializable]
    public class Sprint
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual int ProjectId { get; set; }

        public virtual DateTime? Start { get; set; }

        public virtual DateTime? End { get; set; }

        /// <summary>
        /// Only one sprint of a name may be active in a project.
        /// </summary>
        public virtual bool Active { get; set; }

        public virtual bool InRecycleBin { get; set; }
    }
}
