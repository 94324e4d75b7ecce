using System;

namespace aqua.Dto.TemporaryUploads
{
    /// <summary>
    /// Where the content of a temporary upload is kept.
    /// </summary>
    [Serializable]
    public enum TemporaryUploadStorageType
    {
        Local = 0,
        Database = 1,
        AzureBlobStorage = 2,
    }
}
