/*
 * Stores and serves attachment blobs in Azure Blob Storage behind IBlobStorage, with one Azure
 * container per container name and each blob named by its id. Reads and deletes check container
 * and blob existence with separate requests before acting, while the upload paths create the
 * container on demand. For direct uploads, GetBlobUploadUrl hands out a create-only SAS URL for an
 * HTTP PUT, and ValidateBlob is called afterwards to check the result and reset its headers and
 * metadata. Azure RequestFailedException errors are rethrown wrapped in DataAccessException, while
 * the not-found exceptions from the checks pass through unwrapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using aqua.Dto.Attachments;
using aqua.Exceptions;
using aqua.Files;
using aqua.Utils.Attachments;

namespace aqua.DataAccess.BlobStorage
{
    internal class AzureBlobStorage : IBlobStorage
    {
        private readonly BlobServiceClient _blobServiceClient;

        public AzureBlobStorage(BlobServiceClient blobServiceClient)
        {
            _blobServiceClient = blobServiceClient;
        }

        /// <summary>
        /// Together with Put, this tells callers that direct uploads go through GetBlobUploadUrl
        /// and finish with an HTTP PUT to the returned URL.
        /// </summary>
        public bool IsUploadUrlSupported => true;

        public HostedFileUploadUrlType UploadUrlType => HostedFileUploadUrlType.Put;

        public void DeleteBlob(string containerName, Guid blobId)
        {
            try
            {
                var containerClient = _blobServiceClient.GetBlobContainerClient(containerName);
                // A missing container means there is nothing to delete, so the method returns
                // without error; DeleteIfExists also does nothing for a missing blob, which makes
                // a repeated delete harmless.
                if (containerClient.Exists() == false)
                {
                    return;
                }

                var blobClient = containerClient.GetBlobClient(blobId.ToString());
                blobClient.DeleteIfExists();
            }
            catch (RequestFailedException ex)
            {
                throw CreateException(ex);
            }
        }

        /// <summary>
        /// maxBytes limits the download to a prefix: HttpRange takes an offset and a length, so
        /// maxBytes 1024 fetches bytes 0 to 1023, while null keeps the default range and the whole
        /// blob is downloaded.
        /// </summary>
        public byte[] GetBlob(string containerName, Guid blobId, long? maxBytes = default)
        {
            try
            {
                // Acquire container.
                var containerClient = _blobServiceClient.GetBlobContainerClient(containerName);
                // A missing container and a missing blob both surface as
                // AttachmentBlobNotFoundException; it is not a RequestFailedException, so the
                // catch below lets it through unwrapped.
                if (containerClient.Exists() == false)
                {
                    throw new AttachmentBlobNotFoundException(blobId);
                }

                // Acquire blob client.
                var blobClient = containerClient.GetBlobClient(blobId.ToString());
                if (blobClient.Exists() == false)
                {
                    throw new AttachmentBlobNotFoundException(blobId);
                }

                // Create HttpRange instance to only load the target bytes.
                var range = maxBytes != null
                    ? new HttpRange(0, maxBytes.Value)
                    : default;

                // Load data and convert to byte[].
                return blobClient.DownloadContent(conditions: null, progressHandler: null, range: range, cancellationToken: default).Value.Content.ToArray();
            }
            catch (RequestFailedException ex)
            {
                throw CreateException(ex);
            }
        }

        /// <summary>
        /// Returns a read-only SAS URL valid for AttachmentHeaderHelper.MaxAge from now, with
        /// content type, disposition and cache control signed in so the service answers with those
        /// headers. The container is always checked, but validateBlob false skips the blob check.
        /// </summary>
        public string GetBlobDownloadUrl(string containerName, Guid blobId, string contentType, string contentDisposition, string cacheControl, bool validateBlob = true)
        {
            try
            {
                var containerClient = _blobServiceClient.GetBlobContainerClient(containerName);
                if (containerClient.Exists() == false)
                {
                    throw new AttachmentBlobNotFoundException(blobId);
                }

                var blobClient = containerClient.GetBlobClient(blobId.ToString());
                if (validateBlob)
                {
                    if (blobClient.Exists() == false)
                    {
                        throw new AttachmentBlobNotFoundException(blobId);
                    }
                }

                var sasBuilder = new BlobSasBuilder
                {
                    BlobName = blobId.ToString(),
                    CacheControl = cacheControl,
                    ContentDisposition = contentDisposition,
                    ContentType = contentType,
                    ExpiresOn = DateTimeOffset.UtcNow.Add(AttachmentHeaderHelper.MaxAge)
                };
                sasBuilder.SetPermissions(BlobSasPermissions.Read);

                var sasUrl = blobClient.GenerateSasUri(sasBuilder);

                return sasUrl.AbsoluteUri;
            }
            catch (RequestFailedException ex)
            {
                throw CreateException(ex);
            }
        }

        /// <summary>
        /// Creates the container if needed but not the blob, which the client writes through the
        /// returned URL; the URL carries only Create permission and expires after
        /// AttachmentHeaderHelper.MaxAge.
        /// </summary>
        public string GetBlobUploadUrl(string containerName, Guid blobId)
        {
            try
            {
                BlobContainerClient containerClient = _blobServiceClient.GetBlobContainerClient(containerName);
                containerClient.CreateIfNotExists();

                var blobClient = containerClient.GetBlobClient(blobId.ToString());

                var sasBuilder = new BlobSasBuilder
                {
                    BlobName = blobId.ToString(),
                    ExpiresOn = DateTimeOffset.UtcNow.Add(AttachmentHeaderHelper.MaxAge),
                    ContentType = "application/octet-stream"
                };
                sasBuilder.SetPermissions(BlobSasPermissions.Create);

                Uri sasUrl = blobClient.GenerateSasUri(sasBuilder);
                return sasUrl.AbsoluteUri;
            }
            catch (RequestFailedException ex)
            {
                throw CreateException(ex);
            }
        }

        /// <summary>
        /// Like GetBlob, but it takes the blob name as a plain string, always downloads the whole
        /// blob and reports absence as BlobNotFoundException.
        /// </summary>
        public byte[] ReadBlob(string containerName, string blobId)
        {
            try
            {
                // acquire container
                var containerClient = _blobServiceClient.GetBlobContainerClient(containerName);
                if (containerClient.Exists() == false)
                {
                    throw new BlobNotFoundException(blobId);
                }

                // acquire blob client
                var blobClient = containerClient.GetBlobClient(blobId);
                if (blobClient.Exists() == false)
                {
                    throw new BlobNotFoundException(blobId);
                }

                // return byte[]
                return blobClient.DownloadContent().Value.Content.ToArray();
            }
            catch (RequestFailedException ex)
            {
                throw CreateException(ex);
            }
        }

        public void SaveBlob(string containerName, Guid blobId, byte[] data)
        {
            try
            {
                BlobContainerClient containerClient = _blobServiceClient.GetBlobContainerClient(containerName);
                containerClient.CreateIfNotExists();

                var blobClient = containerClient.GetBlobClient(blobId.ToString());
                // Upload is called without the overwrite flag, so saving under an id that already
                // exists fails with a RequestFailedException, which leaves here as a
                // DataAccessException.
                blobClient.Upload(new BinaryData(data));
            }
            catch (RequestFailedException ex)
            {
                throw CreateException(ex);
            }
        }

        /// <summary>
        /// Checks a blob written through a GetBlobUploadUrl link: it must exist, be a block blob
        /// and have exactly the expected size, otherwise InvalidFileUploadException names the
        /// failed check; for example, 500 stored bytes when 1000 were expected gives
        /// UploadNotFinished.
        /// </summary>
        public void ValidateBlob(string containerName, Guid blobId, long size)
        {
			try
			{
				var containerClient = _blobServiceClient.GetBlobContainerClient(containerName);
				if (!containerClient.Exists())
				{
					throw new InvalidFileUploadException(blobId, FileUploadErrorType.BlobNotFound);
				}

				var blobClient = containerClient.GetBlobClient(blobId.ToString());
				if (!blobClient.Exists())
				{
					throw new InvalidFileUploadException(blobId, FileUploadErrorType.BlobNotFound);
				}

				var properties = blobClient.GetProperties();
				if (properties.Value.BlobType != BlobType.Block)
				{
					throw new InvalidFileUploadException(blobId, FileUploadErrorType.InvalidBlobType);
				}

				if (properties.Value.ContentLength != size)
				{
					throw new InvalidFileUploadException(blobId, FileUploadErrorType.UploadNotFinished);
				}

				// Update content type (for preview)
				blobClient.SetHttpHeaders(httpHeaders: new BlobHttpHeaders
				{
					ContentType = "application/octet-stream"
				});

				// Delete metadata (we don't store them, the preview is very confused by it)
				var metadata = new Dictionary<string, string>();
				// SetMetadata with an empty dictionary replaces all metadata, removing whatever
				// the uploading client attached.
				blobClient.SetMetadata(metadata);
			}
			catch (RequestFailedException ex)
			{
				throw CreateException(ex);
			}
		}

        /// <summary>
        /// Returns rather than throws, so each catch block writes throw CreateException(ex) itself.
        /// </summary>
        private DataAccessException CreateException(Exception innerException)
        {
            return new DataAccessException("The request to the blob storage failed", innerException);
        }
    }
}
