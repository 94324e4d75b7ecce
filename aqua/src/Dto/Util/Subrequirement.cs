/*
 * Holds an id and a name, a Requirement, an edit status and a locking user. The two-argument
 * constructor sets only the id and the name, so the status stays MAY_EDIT.
 */
using System;
using aqua.Dto.Requirements;

namespace aqua.Dto.Util
{
    [Serializable]
    public class Subrequirement
    {
        public Subrequirement() { }

        public Subrequirement(int _id, string _name)
        {
            Id = _id;
            Name = _name;
        }

        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual Requirement Requirement { get; set; }
        public virtual SubrequirementEditStatus EditStatus { get; set; }
        public virtual User LockingUser { get; set; }
    }
}
