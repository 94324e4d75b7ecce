using System;
using System.Runtime.Serialization;

namespace aqua.SyncJira.Common.Exceptions
{
    /// <summary>
    /// A field cannot be written as the mapping asks, or the two sides differ where they must not.
    /// </summary>
    [Serializable]
    public class JiraSyncInvalidFieldOperationException : Exception
    {
        public JiraSyncInvalidFieldOperationException(string _message) : base(_message)
        {
        }

        protected JiraSyncInvalidFieldOperationException(SerializationInfo _info, StreamingContext _context) : base(_info, _context)
        {
        }
    }
}
