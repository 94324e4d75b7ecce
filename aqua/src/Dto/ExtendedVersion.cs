using System;

namespace aqua.Dto
{
    /// <summary>
    /// The version of an item as far as a client copy is concerned: the save version, the
    /// operation number (changes of the item and what belongs to it) and the sub-operation number
    /// (changes that do not alter the item itself).
    /// </summary>
    [Serializable]
    public class ExtendedVersion
    {
        public ExtendedVersion()
        {
        }

        public ExtendedVersion(int _version, int _operationNumber, int _subOperationNumber)
        {
            Version = _version;
            OperationNumber = _operationNumber;
            SubOperationNumber = _subOperationNumber;
        }

        public virtual int Version { get; set; }

        public virtual int OperationNumber { get; set; }

        public virtual int SubOperationNumber { get; set; }

        /// <summary>
        /// Same version and operation number.
        /// </summary>
        public virtual bool IsEqual(ExtendedVersion _other)
        {
            return _other != null && Version == _other.Version && OperationNumber == _other.OperationNumber;
        }

        /// <summary>
        /// Same version, operation number and sub-operation number.
        /// </summary>
        public virtual bool IsEqualConsiderSubOperationNumber(ExtendedVersion _other)
        {
            return IsEqual(_other) && SubOperationNumber == _other.SubOperationNumber;
        }

        /// <summary>
        /// Writes the version numbers into the item.
        /// </summary>
        public virtual void ApplyToBaseObject(aquaThinBaseObject _baseObject)
        {
            _baseObject.Version = Version;
            _baseObject.OperationNumber = OperationNumber;
            _baseObject.SubOperationNumber = SubOperationNumber;
        }
    }
}
