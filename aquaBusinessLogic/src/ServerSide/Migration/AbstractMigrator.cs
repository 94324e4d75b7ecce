/*
 * Runs a batch data migration in chunks. A subclass supplies the items to migrate, how to migrate
 * one chunk, a description for the log and the chunk size, and PerformMigrationInternal drives the
 * rest. The item list is read once in a read-only session. Each chunk is then migrated and
 * committed in its own read-write session, so a failure in one chunk does not undo chunks that
 * were already committed. The method returns true only when no chunk reported failure or threw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.DataAccess.NHibernateSupport;

using log4net;

namespace aqua.BusinessLogic.ServerSide.Migration
{
  public abstract class AbstractMigrator<T>
  {
    private static readonly ILog _Log = LogManager.GetLogger("aqua.BusinessLogic.ServerSide.Migration.AbstractMigrator");


    /// <summary>
    /// Find items that need to be migrated. 
    /// Normally should be termination conditision -- each migration performed makes it less relevant for this function.
    /// MUST BE a realtively fast method.
    /// </summary>
    /// <returns></returns>
    protected abstract IList<T> FindItemsToMigrate();

    /// <summary>
    /// Migrates items that need to be migrated
    /// </summary>
    /// <param name="chunk">Chunk of items to be migrated</param>
    /// <returns></returns>
    protected abstract bool PerformMigrationChunk(IList<T> chunk);

    protected abstract string Description
    {
      get;
    }

    /// <summary>
    /// Must be positive. With zero or a negative value, Take yields nothing and Skip removes
    /// nothing, so the loop in PerformMigrationInternal never ends.
    /// </summary>
    protected abstract int ChunkSize
    {
      get;
    }

    public bool PerformMigrationInternal()
    {
      IList<T> __itemsToMigrate = null;
      using (new ReadOnlySessionScope())
      {
        __itemsToMigrate = FindItemsToMigrate();
      }

      // FindItemsToMigrate must not return null. An empty list ends the run as a success without
      // opening a read-write session.
      if (__itemsToMigrate.Count == 0)
      {
        _Log.DebugFormat("Migration ({0}): nothing to migrate.", Description);
        return true;
      }
      else
      {
        bool __allCalcsWentOK = true;
        // The copy keeps the original list, and its count, for the final log lines while the
        // remainder shrinks. Example: 250 items with ChunkSize 100 give chunks of 100, 100 and 50.
        IList<T> __itemsToMigrateRest = __itemsToMigrate.ToList();

        _Log.DebugFormat("Migration ({0}): starting migration of {1} element(s).", Description, __itemsToMigrateRest.Count);
        while (__itemsToMigrateRest.Count > 0)
        {
          IList<T> __chunk = __itemsToMigrateRest.Take(ChunkSize).ToList();
          __itemsToMigrateRest = __itemsToMigrateRest.Skip(ChunkSize).ToList();

          try
          {
            using (ReadWriteSessionScope __sessionScope = new ReadWriteSessionScope())
            {
              bool __migrationSucceeded = PerformMigrationChunk(__chunk);
              
              // A chunk that returns false is still committed below; only an exception skips the
              // Commit.
              if (!__migrationSucceeded)
                __allCalcsWentOK = false;
              
              _Log.DebugFormat("Migration ({0}): next chunk has been processed ({1} elements, chunk processing result: {2}). Commit is performed here. {3} elements left to be processed.", Description, __chunk.Count, __migrationSucceeded ? "OK" : "FAILURE", __itemsToMigrateRest.Count);
              __sessionScope.Commit();
            }
          }
          catch (Exception __ex)
          {
            // The loop goes on with the next chunk after an exception, so one bad chunk does not
            // stop the rest, but the overall result becomes false.
            String __errorMessage = String.Format("Migration ({0}): Exception occurred. Changes in the whole chunk will be rolled back.", Description);
            _Log.Error(__errorMessage, __ex);
            __allCalcsWentOK = false;
          }
        }

        if (!__allCalcsWentOK)
        {
          _Log.WarnFormat("Migration ({0}): all {1} elements have been processed. Problems were found (see above)", Description, __itemsToMigrate.Count);
          return false;
        }
        _Log.DebugFormat("Migration ({0}): all {1} elements have been processed.", Description, __itemsToMigrate.Count);
        return true;
      }
    }
  }
}
