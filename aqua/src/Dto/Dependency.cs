using System;

namespace aqua.Dto
{
    /// <summary>
    /// A dependency between two items (A depends on B in the way the type says).
    /// </summary>
    [Serializable]
    public class Dependency : aquaElement
    {
        public virtual int Id { get; set; }

        public virtual aquaThinBaseObject ItemA { get; set; }

        public virtual aquaThinBaseObject ItemB { get; set; }

        public virtual DependencyType DependencyType { get; set; }
    }
}
