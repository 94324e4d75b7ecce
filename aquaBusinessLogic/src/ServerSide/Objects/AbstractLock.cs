/*
 * Holds the state shared by every lock record: the owning user, the session key, when the lock
 * started and when it was last touched. The locked object's id is left to subclasses through the
 * abstract Id property. Each subclass maps Id onto its own id field, and UniqueId joins the
 * runtime type name with that id.
 */
using System;
using aqua.Dto;

namespace aqua.BusinessLogic.ServerSide.Objects
{
    public abstract class AbstractLock
    {
        private User _Owner;
        private String _SessionKey;
        private DateTime _Start;
        private DateTime _TouchTime;
        public abstract Int32 Id
        {
            get;
            set;
        }
        public AbstractLock(
            User owner,
            String sessionKey,
            DateTime start,
            DateTime touchTime)
        {
            _Owner = owner;
            _SessionKey = sessionKey;
            _Start = start;
            _TouchTime = touchTime;
        }
        public AbstractLock()
        {
        }
        public virtual User Owner
        {
            get { return _Owner; }
            set { _Owner = value; }
        }
        public virtual String SessionKey
        {
            get { return _SessionKey; }
            set { _SessionKey = value; }
        }
        public virtual DateTime StartTime
        {
            get { return _Start; }
            set { _Start = value; }
        }
        public virtual DateTime TouchTime
        {
            get { return _TouchTime; }
            set { _TouchTime = value; }
        }

        /// <summary>
        /// GetType() returns the runtime type, so a lazy-load proxy subclass produces a different
        /// prefix than the plain lock class does for the same id.
        /// </summary>
        public virtual string UniqueId
        {
            get { return this.GetType().ToString() + "." + this.Id; }
        }
    }
}
