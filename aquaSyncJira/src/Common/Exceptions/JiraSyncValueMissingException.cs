using System;
using System.Runtime.Serialization;

namespace aqua.SyncJira.Common.Exceptions
{
    /// <summary>
    /// A mapped field is missing from the Jira issue.
    /// </summary>
    [Serializable]
    public class JiraSyncValueMissingException : Exception
    {
        public JiraSyncValueMissingException(string _message) : base(_message)
        {
        }

        protected JiraSyncValueMissingException(SerializationInfo _info, StreamingContext _context) : base(_info, _context)
        {
        }
    }
}
