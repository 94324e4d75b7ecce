using System;
using aqua.Dto.Interfaces;

namespace aqua.Dto.UserView
{
    /// <summary>
    /// A saved filter of the item lists of a project, private to its owner or public.
    /// </summary>
    [Serializable]
    public class UserView : IPublishableElement
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual int ProjectId { get; set; }

        /// <summary>
        /// The user who created the view.
        /// </summary>
        public virtual int OwnerId { get; set; }

        public virtual bool IsPublic { get; set; }

        /// <summary>
        /// A view kept only while it is used, not listed with the saved ones.
        /// </summary>
        public virtual bool IsTemporary { get; set; }

        public virtual UserViewType UserViewType { get; set; }

        /// <summary>
        /// The item types the view applies to.
        /// </summary>
        public virtual ObjectTypeMask ApplicableItemTypes { get; set; }

        /// <summary>
        /// The filter (<see cref="UserViewFilterData"/>) as XML.
        /// </summary>
        public virtual string FilterXml { get; set; }

        /// <summary>
        /// An unsaved copy.
        /// </summary>
        public virtual UserView GetTransientCopy()
        {
            UserView copy = (UserView)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }
    }
}
