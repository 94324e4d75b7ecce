namespace aqua.DataAccess.BlobStorage
{
    /// <summary>
    /// How a client uploads a hosted file to an upload URL of the blob storage.
    /// </summary>
    public enum HostedFileUploadUrlType
    {
        /// <summary>An HTTP PUT of the file content to the URL.</summary>
        Put
    }
}
