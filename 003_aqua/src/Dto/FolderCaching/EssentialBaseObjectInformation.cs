using System;

namespace aqua.Dto.FolderCaching
{
    [Serializable]
    public class EssentialBaseObjectInformation
    {
        /// <summary>What the client knows of an item in a cached folder: enough to tell whether it is still current.</summary>
        public virtual int Id { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual int ProjectFolderId { get; set; }
        public virtual ObjectType ObjectType { get; set; }
        public virtual int Version { get; set; }
        public virtual int OperationNumber { get; set; }
        public virtual int SubOperationNumber { get; set; }

        /// <summary>True if the other information is the same state of the same item: same version, operation and sub-operation number.</summary>
        public virtual bool CheckIfUpToDateConsiderSubOperationNumber(EssentialBaseObjectInformation _other)
        {
            return _other != null
                && Id == _other.Id
                && Version == _other.Version
                && OperationNumber == _other.OperationNumber
                && SubOperationNumber == _other.SubOperationNumber;
        }
    }
}
