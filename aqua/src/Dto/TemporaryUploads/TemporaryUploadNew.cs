using System;

namespace aqua.Dto.TemporaryUploads
{
    /// <summary>
    /// What a client says about a file it is going to upload.
    /// </summary>
    [Serializable]
    public class TemporaryUploadNew
    {
        public virtual string FileName { get; set; }

        public virtual long FileSize { get; set; }
    }
}
