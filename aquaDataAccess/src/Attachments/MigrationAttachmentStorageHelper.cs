/*
 * Decides whether the customer in the current call context uses external attachment storage.
 * Without separate customer databases the answer is always false. Otherwise, a customer listed in
 * the configured migrated ids counts as migrated, and any other customer follows the
 * UseExternalAttachmentStorage flag from the customer cache.
 */
using System.Collections.Generic;

using aqua.DataAccess.Caching;
using aqua.DataAccess.Databases;
using aqua.Exceptions;

namespace aqua.DataAccess.Attachments
{
   internal class MigrationAttachmentStorageHelper : IMigrationAttachmentStorageHelper
   {
      private readonly ISet<int> _migratedCustomerIds;
      private readonly ICustomerCache _customerCache;
      private readonly ICustomerDatabaseManager _customerDatabaseManager;

      public MigrationAttachmentStorageHelper(ISet<int> migratedCustomerIds, ICustomerCache customerCache, ICustomerDatabaseManager customerDatabaseManager)
      {
         _migratedCustomerIds = migratedCustomerIds;
         _customerCache = customerCache;
         _customerDatabaseManager = customerDatabaseManager;
      }
      public ISet<int> MigratedCustomerIds => _migratedCustomerIds;

      public bool IsCustomerMigrated()
      {
         if(_customerDatabaseManager.SupportsSeparateCustomerDatabases == false)
            return false;

         int customerId = _customerDatabaseManager.CustomerIdInCallContext;

         // The configured set is checked first, so a listed customer needs no cache lookup and its
         // flag is ignored.
         if(_migratedCustomerIds.Contains(customerId))
            return true;

         var customer = _customerCache.GetCustomerById(customerId);

         if (customer == null)
            throw new DataAccessException($"The customer with ID {customerId} is not in the cache");

         return customer.UseExternalAttachmentStorage;

      }
   }
}
