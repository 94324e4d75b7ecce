using System;
using System.Runtime.Serialization;
using NHibernate;

namespace aqua.Exceptions
{
    /// <summary>
    /// The database chose this transaction as a deadlock victim. Carries a dump of the other threads
    /// that were inside NHibernate at that moment, to find the other party of the deadlock.
    /// </summary>
    [Serializable]
    public class DeadlockADOException : ADOException
    {
        /// <summary>
        /// The stacks of the other threads that were in the database layer when the deadlock was reported.
        /// </summary>
        public string OtherThreadsDump { get; private set; }

        public DeadlockADOException(string message, Exception innerException, string sql, string otherThreadsDump)
            : base(message + Environment.NewLine + "Other threads:" + Environment.NewLine + otherThreadsDump, innerException, sql)
        {
            OtherThreadsDump = otherThreadsDump;
        }

        protected DeadlockADOException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            OtherThreadsDump = info.GetString(nameof(OtherThreadsDump));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(OtherThreadsDump), OtherThreadsDump);
        }
    }
}
