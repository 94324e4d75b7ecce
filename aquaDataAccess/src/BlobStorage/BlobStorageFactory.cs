/*
 * Builds the IBlobStorage implementation for a storage type from a connection string, turning
 * construction failures into DataAccessException that names the StorageConnection setting.
 */
using System;
using Azure.Storage.Blobs;

namespace aqua.DataAccess.BlobStorage
{
    public class BlobStorageFactory : IBlobStorageFactory
    {
        /// <summary>
        /// The explicit interface member forwards to the internal static method, so code in this
        /// assembly can create storage without a factory instance.
        /// </summary>
        IBlobStorage IBlobStorageFactory.CreateBlobStorage(BlobStorageType storageType, string connectionString)
            => CreateBlobStorage(storageType, connectionString);

        internal static IBlobStorage CreateBlobStorage(BlobStorageType storageType, string connectionString)
        {
            switch (storageType)
            {
                case BlobStorageType.Azure:
                    return CreateAzureBlobStorage(connectionString);
                case BlobStorageType.S3:
                    return CreateS3BlobStorage(connectionString);
                default:
                    // Any storage type other than Azure or S3 is rejected here.
                    throw new ArgumentException("Unsupported storage type", nameof(storageType));
            }
        }

        private static IBlobStorage CreateAzureBlobStorage(string connectionString)
        {
            try
            {
                // The BlobServiceClient constructor parses the connection string, so a malformed
                // value fails here and is rewrapped below.
                return new AzureBlobStorage(new BlobServiceClient(connectionString));
            }
            catch (Exception ex)
            {
                throw new Exceptions.DataAccessException("The setting StorageConnection is invalid (could not create the BlobServiceClient)", ex);
            }
        }

        private static IBlobStorage CreateS3BlobStorage(string connectionString)
        {
            if (Attachments.S3ConnectionString.TryParse(connectionString, out var s3ConnectionString) == false)
            {
                throw new Exceptions.DataAccessException($"The setting StorageConnection is invalid");
            }

            try
            {
                var s3Config = new Amazon.S3.AmazonS3Config();
                s3ConnectionString.ApplyTo(s3Config);
                // The parsed connection string supplies the credentials, the endpoint settings
                // applied to the config, and the single bucket that holds every container as a key
                // prefix.
                return new S3BlobStorage(new Amazon.S3.AmazonS3Client(s3ConnectionString.AccessKeyId, s3ConnectionString.SecretAccessKey, s3Config), s3ConnectionString.BucketName);
            }
            catch (Exception ex)
            {
                throw new Exceptions.DataAccessException("The setting StorageConnection is invalid (could not create AmazonS3Client)", ex);
            }
        }

    }
}
