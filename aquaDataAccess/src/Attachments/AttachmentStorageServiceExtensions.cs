/*
 * Registers the attachment storage for dependency injection based on application settings. The
 * AttachmentStorageType setting selects one of three setups: content in database rows, blobs in
 * Azure or S3 storage, or a migration mode that routes each call per customer between the two. The
 * external blob store is built once from AttachmentStorageConnection at registration time and
 * captured by the singleton factory. The factory resolves its other dependencies on first use. In
 * migration mode the migrated customer ids are parsed from settings up front and handed to the
 * migration helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using Microsoft.Extensions.DependencyInjection;

using aqua.Exceptions;
using aqua.DataAccess.BlobStorage;
using aqua.Utils.Files;

namespace aqua.DataAccess.Attachments
{
   internal static class AttachmentStorageServiceExtensions
   {
      public static void AddAttachmentStorage(this IServiceCollection services, NameValueCollection settings)
      {
         // Registered in every mode; the external and migration setups resolve it from the
         // provider inside their factories.
         services.AddSingleton<IExternalAttachmentStorageHelper, ExternalAttachmentStorageHelper>();

         AttachmentStorageType attachmentStorageType = AttachmentStorageType.Database;

         // A missing setting keeps the Database default. A present but unparsable value, including
         // an empty string, throws. The name match is case-sensitive.
         if (settings["AttachmentStorageType"] != null && Enum.TryParse(settings["AttachmentStorageType"], out attachmentStorageType) == false)
            throw new DataAccessException("The setting AttachmentStorageType is invalid");

         string connectionString = settings["AttachmentStorageConnection"];

         if (attachmentStorageType == AttachmentStorageType.AzureMigration || attachmentStorageType == AttachmentStorageType.S3Migration)
         {
            if(TryParseCustomerIds(settings["AttachmentStorageMigratedCustomerIds"], out var migratedCustomerIds) == false)
               throw new DataAccessException("The setting AttachmentStorageMigratedCustomerIds is invalid");

            // ActivatorUtilities passes the parsed set as an explicit argument and resolves the
            // helper's remaining constructor parameters from the provider.
            services.AddSingleton<IMigrationAttachmentStorageHelper>(sp => ActivatorUtilities.CreateInstance<MigrationAttachmentStorageHelper>(sp, migratedCustomerIds));
            IBlobStorage externalBlobStorage = BlobStorageFactory.CreateBlobStorage(GetBlobStorageType(attachmentStorageType), connectionString);

            services.AddSingleton<IAttachmentStorage>(sp => 
            {
               IFileUploadChecker fileUploadChecker = sp.GetRequiredService<IFileUploadChecker>();
               INHibernateHelper nHibernateHelper = sp.GetRequiredService<INHibernateHelper>();
               IExternalAttachmentStorageHelper externalStorageHelper = sp.GetRequiredService<IExternalAttachmentStorageHelper>();
               IMigrationAttachmentStorageHelper migrationStorageHelper = sp.GetRequiredService<IMigrationAttachmentStorageHelper>();

               // The migration storage takes the database store first and the external one second,
               // matching its constructor's parameter order.
               DatabaseAttachmentStorage databaseStorage = new DatabaseAttachmentStorage(nHibernateHelper);
               ExternalAttachmentStorage externalStorage = new ExternalAttachmentStorage(externalBlobStorage, externalStorageHelper, fileUploadChecker, nHibernateHelper);
               return new MigrationAttachmentStorage(databaseStorage, externalStorage, migrationStorageHelper);
            });
         }
         else if (attachmentStorageType == AttachmentStorageType.Azure || attachmentStorageType == AttachmentStorageType.S3)
         {
            IBlobStorage externalBlobStorage = BlobStorageFactory.CreateBlobStorage(GetBlobStorageType(attachmentStorageType), connectionString);

            services.AddSingleton<IAttachmentStorage>(sp =>
            {
               IFileUploadChecker fileUploadChecker = sp.GetRequiredService<IFileUploadChecker>();
               INHibernateHelper nHibernateHelper = sp.GetRequiredService<INHibernateHelper>();
               IExternalAttachmentStorageHelper externalStorageHelper = sp.GetRequiredService<IExternalAttachmentStorageHelper>();

               return new ExternalAttachmentStorage(externalBlobStorage, externalStorageHelper, fileUploadChecker, nHibernateHelper);
            } );
         }
         else
            services.AddSingleton <IAttachmentStorage,DatabaseAttachmentStorage>();
      }

      /// <summary>
      /// Parses a comma-separated id list into a set. Null or empty yields an empty set and true.
      /// For "3,7,7" the result is {3,7}. For "3,,7" the empty element fails to parse, the output
      /// is set to null and the method returns false. int.TryParse tolerates spaces around each
      /// number, so "3, 7" also parses.
      /// </summary>
      public static bool TryParseCustomerIds(string value, out ISet<int> migratedCustomerIds)
      {
         migratedCustomerIds = new HashSet<int>();

         if (string.IsNullOrEmpty(value) == true)
            return true;

         string[] stringIds = value.Split(',');

         foreach (string stringId in stringIds)
         {
            if(int.TryParse(stringId, out var id) == false)
            {
               migratedCustomerIds = null;
               return false;
            }

            migratedCustomerIds.Add(id);
         }

         return true;
      }

      /// <summary>
      /// Maps the plain and migration variants to the same blob backend. Database has no blob
      /// backend and throws ArgumentException.
      /// </summary>
      public static BlobStorageType GetBlobStorageType(AttachmentStorageType storageType)
      {
         switch (storageType)
         {
            case AttachmentStorageType.Azure:
            case AttachmentStorageType.AzureMigration:
               return BlobStorageType.Azure;

            case AttachmentStorageType.S3:
            case AttachmentStorageType.S3Migration:
               return BlobStorageType.S3;

            default:
               throw new ArgumentException("Unsupported storage type", nameof(storageType));
         }
      }
   }
}
