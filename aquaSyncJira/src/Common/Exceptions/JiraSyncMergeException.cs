using System;
using System.Runtime.Serialization;

namespace aqua.SyncJira.Common.Exceptions
{
    /// <summary>
    /// Merging found differences between the aqua item and the Jira issue.
    /// </summary>
    [Serializable]
    public class JiraSyncMergeException : Exception
    {
        public JiraSyncMergeException(string _message) : base(_message)
        {
        }

        protected JiraSyncMergeException(SerializationInfo _info, StreamingContext _context) : base(_info, _context)
        {
        }
    }
}
