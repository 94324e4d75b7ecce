using System;

namespace aqua.Dto.Customization
{
    /// <summary>
    /// One value of a value set (e.g. a status). Items store its id.
    /// </summary>
    [Serializable]
    public class FieldValue
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        /// <summary>
        /// Order of the value within its set.
        /// </summary>
        public virtual int Position { get; set; }

        /// <summary>
        /// A deleted value is kept for the items that still refer to it but is no longer offered.
        /// </summary>
        public virtual bool Deleted { get; set; }

        /// <summary>
        /// For a status: items with it count as accepted (done) in agile statistics.
        /// </summary>
        public virtual bool AgileStatusIsAccepting { get; set; }

        /// <summary>
        /// For a status: items with it are not shown in the backlog.
        /// </summary>
        public virtual bool AgileStatusHideInBacklog { get; set; }

        /// <summary>
        /// An unsaved copy.
        /// </summary>
        public virtual FieldValue Clone()
        {
            return new FieldValue { Name = Name, Position = Position, Deleted = Deleted, AgileStatusIsAccepting = AgileStatusIsAccepting, AgileStatusHideInBacklog = AgileStatusHideInBacklog };
        }
    }
}
