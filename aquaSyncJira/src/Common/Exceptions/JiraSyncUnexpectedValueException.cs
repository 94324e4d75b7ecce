using System;
using System.Runtime.Serialization;

namespace aqua.SyncJira.Common.Exceptions
{
    /// <summary>
    /// A value read from Jira or aqua is not what the sync expects, e.g. an unknown user or dictionary entry.
    /// </summary>
    [Serializable]
    public class JiraSyncUnexpectedValueException : Exception
    {
        public JiraSyncUnexpectedValueException(string _message) : base(_message)
        {
        }

        protected JiraSyncUnexpectedValueException(SerializationInfo _info, StreamingContext _context) : base(_info, _context)
        {
        }
    }
}
