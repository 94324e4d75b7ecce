using System;

namespace aqua.Dto.FolderCaching
{
    [Serializable]
    public class EssentialBaseObjectInformation
    {
        public EssentialBaseObjectInformation()
        {
        }

        /// <summary>The columns the folder queries select with "select new EssentialBaseObjectInformation(...)".</summary>
        public EssentialBaseObjectInformation(int _id, ObjectType _objectType, int _projectId, int _projectFolderId, int _version, int _operationNumber, int _subOperationNumber)
        {
            Id = _id;
            ObjectType = _objectType;
            ProjectId = _projectId;
            ProjectFolderId = _projectFolderId;
            Version = _version;
            OperationNumber = _operationNumber;
            SubOperationNumber = _subOperationNumber;
        }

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
