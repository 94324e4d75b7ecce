/*
 * Exception type carrying only a message, plus the protected serialization constructor that
 * rebuilds an instance from SerializationInfo when it is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace aqua.SyncJira.Common.Exceptions
{
    /// <summary>
    /// The Jira issue no longer exists.
    /// </summary>
    [Serializable]
    public class JiraSyncJiraItemNotFoundException : Exception
    {
        public JiraSyncJiraItemNotFoundException(string _message) : base(_message)
        {
        }

        protected JiraSyncJiraItemNotFoundException(SerializationInfo _info, StreamingContext _context) : base(_info, _context)
        {
        }
    }
}
