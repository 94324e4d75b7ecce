/*
 * Raised when a requirement change would break the tree, carrying a Type that says how.
 * GetObjectData writes Type into the serialization data under the key "Type" and the protected
 * constructor reads it back, so it survives serialization.
 */
using System;
using System.Runtime.Serialization;

namespace aqua.Dto.Requirements
{
    /// <summary>
    /// A change would break the requirement tree.
    /// </summary>
    [Serializable]
    public class RequirementHierarchyException : Exception
    {

        /// <summary>
        /// How the tree would break.
        /// </summary>
        public RequirementHierarchyExceptionType Type { get; private set; }

        /// <summary>
        /// The message-only constructors leave Type at its default, the first enum value.
        /// </summary>
        public RequirementHierarchyException()
        {
        }

        public RequirementHierarchyException(string _message)
            : base(_message)
        {
        }

        public RequirementHierarchyException(string _message, Exception _innerException)
            : base(_message, _innerException)
        {
        }

        public RequirementHierarchyException(RequirementHierarchyExceptionType _type)
            : base("Invalid requirement hierarchy: " + _type)
        {
            Type = _type;
        }

        protected RequirementHierarchyException(SerializationInfo _info, StreamingContext _context)
            : base(_info, _context)
        {
            // Stored as an int by GetObjectData; both sides must use the same key.
            Type = (RequirementHierarchyExceptionType)_info.GetInt32("Type");
        }

        public override void GetObjectData(SerializationInfo _info, StreamingContext _context)
        {
            base.GetObjectData(_info, _context);
            _info.AddValue("Type", (int)Type);
        }
    }
}
