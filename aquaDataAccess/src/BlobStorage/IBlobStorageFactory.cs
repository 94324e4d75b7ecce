using System;
using Azure.Storage.Blobs;

namespace aqua.DataAccess.BlobStorage
{
    /// <summary>
    /// Creates the blob storage of a storage type.
    /// </summary>
    public interface IBlobStorageFactory
    {
        IBlobStorage CreateBlobStorage(BlobStorageType storageType, string connectionString);
    }
}
