/*
 * Implements IBlobStorage on one Amazon S3 bucket, mapping each container name and blob id to the
 * object key container/blobId, so containers are only key prefixes and are never created or
 * checked. Reads copy the whole response stream into memory, a 404 from S3 becomes the matching
 * not-found exception, and other AmazonS3Exception errors are wrapped in DataAccessException.
 * Direct client uploads are not offered: the upload URL and validation members throw
 * NotSupportedException, so callers check IsUploadUrlSupported first and go through SaveBlob.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using aqua.Dto.Attachments;
using aqua.Exceptions;
using aqua.Utils.Attachments;
using System;
using System.IO;
using System.Net;

namespace aqua.DataAccess.BlobStorage
{
    internal class S3BlobStorage : IBlobStorage
    {
        private readonly IAmazonS3 _s3Client;
        private readonly string _bucketName;

        public S3BlobStorage(IAmazonS3 s3Client, string bucketName)
        {
            _s3Client = s3Client;
            _bucketName = bucketName;
        }

        public bool IsUploadUrlSupported => false;

        /// <summary>
        /// Throws on read, so it only makes sense when IsUploadUrlSupported is true, which never
        /// holds here.
        /// </summary>
        public HostedFileUploadUrlType UploadUrlType => throw new NotSupportedException("This storage does not support direct uploads");

        public void DeleteBlob(string containerName, Guid blobId)
        {
            try
            {
                // S3 reports success when deleting a key that does not exist, so no existence
                // check is made.
                _s3Client.DeleteObject(_bucketName, $"{containerName}/{blobId}");
            }
            catch (AmazonS3Exception ex)
            {
                throw CreateException(ex);
            }
        }

        public byte[] GetBlob(string containerName, Guid blobId, long? maxBytes = null)
        {
            try
            {
                var request = new GetObjectRequest()
                {
                    BucketName = _bucketName,
                    Key = $"{containerName}/{blobId}"
                };

                if (maxBytes != null)
                {
                    // Asks S3 for a byte range starting at offset zero and ending at maxBytes;
                    // without maxBytes the whole object is fetched.
                    request.ByteRange = new ByteRange(0, maxBytes.Value);
                }

                using (GetObjectResponse response = _s3Client.GetObject(request))
                using (var memoryStream = new MemoryStream())
                {
                    response.ResponseStream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                throw new AttachmentBlobNotFoundException(blobId);
            }
            catch (AmazonS3Exception ex)
            {
                throw CreateException(ex);
            }
        }

        public string GetBlobDownloadUrl(string containerName, Guid blobId, string contentType, string contentDisposition, string cacheControl, bool validateBlob = true)
        {
            try
            {
                // GetObjectMetadata issues a HEAD request, and a 404 from it lands in the NotFound
                // filter below as AttachmentBlobNotFoundException; with validateBlob false, no
                // request is made before signing.
                if (validateBlob)
                {
                    // Test if the object exists
                    _ = _s3Client.GetObjectMetadata(_bucketName, $"{containerName}/{blobId}");
                }

                var request = new GetPreSignedUrlRequest()
                {
                    BucketName = _bucketName,
                    Verb = HttpVerb.GET,
                    Key = $"{containerName}/{blobId}",
                    Expires = DateTime.UtcNow.Add(AttachmentHeaderHelper.MaxAge),
                    Protocol = _s3Client.Config.ServiceURL?.StartsWith("http://") == true ? Protocol.HTTP : Protocol.HTTPS
                };
                // These overrides are signed into the URL, so S3 answers the download with these
                // headers instead of the stored ones.
                request.ResponseHeaderOverrides.CacheControl = cacheControl;
                request.ResponseHeaderOverrides.ContentDisposition = contentDisposition;
                request.ResponseHeaderOverrides.ContentType = contentType;

                return _s3Client.GetPreSignedURL(request);
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                throw new AttachmentBlobNotFoundException(blobId);
            }
            catch (AmazonS3Exception ex)
            {
                throw CreateException(ex);
            }
        }

        public string GetBlobUploadUrl(string containerName, Guid blobId)
        {
            throw new NotSupportedException("This storage does not support direct uploads");
        }

        public byte[] ReadBlob(string containerName, string blobId)
        {
            try
            {
                var request = new GetObjectRequest()
                {
                    BucketName = _bucketName,
                    Key = $"{containerName}/{blobId}"
                };
                
                using (GetObjectResponse response = _s3Client.GetObject(request))
                using (var memoryStream = new MemoryStream())
                {
                    response.ResponseStream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                // Missing keys surface as BlobNotFoundException carrying the string id, unlike
                // GetBlob.
                throw new BlobNotFoundException(blobId);
            }
            catch (AmazonS3Exception ex)
            {
                throw CreateException(ex);
            }
        }

        public void SaveBlob(string containerName, Guid blobId, byte[] data)
        {
            try
            {
                var key = $"{containerName}/{blobId}";
                // PutObject replaces an existing object with the same key, so saving twice keeps
                // the last data; the stream wraps data without copying it and is disposed once the
                // upload call returns.
                using (var memoryStream = new MemoryStream(data))
                {
                    _s3Client.PutObject(new PutObjectRequest()
                    {
                        BucketName = _bucketName,
                        Key = key,
                        InputStream = memoryStream
                    });
                }
            }
            catch (AmazonS3Exception ex)
            {
                throw CreateException(ex);
            }
        }

        public void ValidateBlob(string containerName, Guid blobId, long size)
        {
            throw new NotSupportedException("This storage does not support direct uploads");
        }

        private DataAccessException CreateException(Exception innerException)
        {
            return new DataAccessException("The request to the blob storage failed", innerException);
        }
    }
}
