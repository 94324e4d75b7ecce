using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// An item together with a user, e.g. a locked item and the user who holds the lock.
    /// </summary>
    [Serializable]
    public class ObjectUserHolder
    {
        public ObjectUserHolder()
        {
        }

        public ObjectUserHolder(aquaThinBaseObject _object, User _user)
        {
            Object = _object;
            User = _user;
        }

        public virtual aquaThinBaseObject Object { get; set; }

        public virtual User User { get; set; }
    }
}
