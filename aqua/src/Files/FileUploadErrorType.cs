namespace aqua.Files
{
    /// <summary>
    /// Why an uploaded file was refused.
    /// </summary>
    public enum FileUploadErrorType
    {
        None,
        TypeNotAllowed,
        FileNameRejected,
        FileExtensionNotAllowed,
        BlobNotFound,
        InvalidBlobType,
        UploadNotFinished
    }
}
