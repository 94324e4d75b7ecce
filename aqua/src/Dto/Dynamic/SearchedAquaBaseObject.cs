/*
 * One search hit: the item's id, name, type and project name.
 */
using System;

namespace aqua.Dto.Dynamic
{
    [Serializable]
    public class SearchedAquaBaseObject
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual ObjectType ObjectType { get; set; }
        public virtual string ProjectName { get; set; }
    }
}
