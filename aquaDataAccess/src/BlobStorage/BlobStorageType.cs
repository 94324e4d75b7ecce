namespace aqua.DataAccess.BlobStorage
{
    /// <summary>
    /// Kind of blob storage that BlobStorageFactory creates.
    /// </summary>
    public enum BlobStorageType
    {
        Azure,
        S3,
        /// <summary>The name the licence swap code uses for the Azure storage.</summary>
        BlobStorageAzure = Azure
    }
}
