using System;
using System.Collections.Generic;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto.ProjectPlan.Synchronization;

namespace aqua.BusinessLogic.ServerSide {
  /// <summary>
  /// Controller class to start/stop the project plan synchronization thread.
  /// </summary>
  public class ProjectPlanItemSynchronizationController {

    private static log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(ProjectPlanItemSynchronizationController));

    /// <summary>
    /// Thread where the synchronization job is executed.
    /// </summary>
    private System.Threading.Thread _Thread;

    /// <summary>
    /// Automatically controlled variable to determine, if the batch thread should continue running.
    /// </summary>
    private volatile bool _ContinueRunning = true;

    /// <summary>
    /// Starts the batch thread.
    /// </summary>
    public void Start() {
      _Thread = new System.Threading.Thread(new System.Threading.ThreadStart(Run));
      _Thread.Start();
    }

    /// <summary>
    /// Stops the batch thread.
    /// </summary>
    public void Stop() {
      _Log.Info("- Stopping PPlan synchronization controller");
      _ContinueRunning = false;
      // Join waits until the current pass over all customer databases and the 5-second sleep
      // finish, so stopping can take that long. Stop throws if Start was never called.
      _Thread.Join();
      _Log.Info("- PPlan synchronization controller controller stopped");
    }

    /// <summary>
    /// This method constantly processes the internal project plan change queue and executes the synchronization steps
    /// </summary>
    protected void Run() {
      while(_ContinueRunning) {
        MultiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(
          false, // skip after exception (expected: if mandant is marked to be deleted)
          /* 
           * do not parallelize: 
           * - guarantee, that synchronization queue items are executed in the order they are inserted
           * - PPlan synchronization is not intended for massive amount of data. Parallelizing is a large unneeded overhead (would require conflict resolution)
           */
          delegate () {
            // The outer catch keeps a failure in fetching one customer's queue from ending the
            // loop for other customers.
            try {              
              IList<ProjectPlanSynchronizationQueueItem> itemsToSync = null;
              using (new ReadOnlySessionScope()) {
                itemsToSync = ProjectPlanDataManager.FetchSynchronizationQueueItems();
              }

              // synchronize each pplan item
              foreach (ProjectPlanSynchronizationQueueItem item in itemsToSync) {
                bool successful = false;

                // dispatch synchronization
                try {
                  // The synchronization runs in its own session, separate from the queue update
                  // below, so a failed synchronization does not lose the retry bookkeeping.
                  using (ReadWriteSessionScope readWriteSessionScope = new ReadWriteSessionScope()) {
                    successful = ServerProjectPlanItemSynchronizationManager.SynchronizeItem(item);
                    // commit, if everything worked
                    readWriteSessionScope.Commit();
                  }
                } catch (Exception e) {
                  _Log.Error("Error during synchronizing project plans for items", e);
                  successful = false;
                }
                
                // always commit synchronization queue item manipulation separetely
                using (ReadWriteSessionScope readWriteSessionScope = new ReadWriteSessionScope()) {
                  if (successful) { // if synchronization was sucesful: delete the queue entry
                    readWriteSessionScope.Session.Delete(item);
                  } else { // if there was a problem: reschedule
                    item.RetryCount = item.RetryCount + 1;
                    // Backoff grows tenfold per retry: retry 1 waits 10 s, retry 2 100 s, retry 3
                    // 1000 s. There is no upper limit.
                    item.ValidFrom = DateTime.Now.AddSeconds(Math.Pow(10, item.RetryCount));
                    readWriteSessionScope.SaveOrUpdate(item);
                  }

                  // commit
                  readWriteSessionScope.Commit();
                } // end outer readwrite scope
              } // proceed with next item
            } catch (Exception e) {
              _Log.Error("Error during synchronizing project plans for items", e);
            }
          }
        );

        // Wait before executing job again
        System.Threading.Thread.Sleep(new TimeSpan(0,0,5));
      }
    }
  }
}
