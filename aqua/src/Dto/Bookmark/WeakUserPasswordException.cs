/*
 * Exception with the usual four constructors, the protected one restoring it from serialized data.
 * It adds no fields, so the base class serialization covers it.
 */
using System;
using System.Runtime.Serialization;

namespace aqua.Dto.Bookmark
{
    /// <summary>
    /// A new password does not meet the password rules.
    /// </summary>
    [Serializable]
    public class WeakUserPasswordException : Exception
    {
        public WeakUserPasswordException() { }

        public WeakUserPasswordException(string message) : base(message) { }

        public WeakUserPasswordException(string message, Exception innerException) : base(message, innerException) { }

        protected WeakUserPasswordException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
