using System;
using System.Runtime.Serialization;

namespace aqua.SyncJira.Common.Exceptions
{
    /// <summary>
    /// A sync step cannot be carried out in the current state.
    /// </summary>
    [Serializable]
    public class JiraSyncInvalidOperationException : Exception
    {
        public JiraSyncInvalidOperationException(string _message) : base(_message)
        {
        }

        protected JiraSyncInvalidOperationException(SerializationInfo _info, StreamingContext _context) : base(_info, _context)
        {
        }
    }
}
