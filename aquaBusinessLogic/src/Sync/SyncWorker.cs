/*
 * Runs one configured synchronization module on its own thread. Init must come first: it keeps the
 * configuration, creates the module by reflection from the configured type descriptor and
 * initializes the module with that configuration. Start launches a thread that repeatedly runs the
 * module's Sync inside the configured customer's database and then sleeps SyncInterval seconds.
 * Stop clears the shared volatile flag and joins the thread. Exceptions are logged inside the
 * loop, so one failed round does not end the worker.
 */
using System;
using System.Threading;
using aqua.Dto.Sync;
using aqua.Sync;
using log4net;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;

namespace aqua.BusinessLogic.Sync
{
    public class SyncWorker
    {
        private SyncModuleConfiguration _SyncModuleConfiguration;
        private ISyncModule _SyncModule;

        private static ILog _Log = LogManager.GetLogger(typeof(SyncWorker));
        /// <summary>
        /// This flag is shared between the caller of Start and Stop and the worker thread. It is
        /// volatile so the loop in Run sees Stop's write on its next check.
        /// </summary>
        private volatile bool _ContinueRunning;
        private Thread _Thread;

        public void Start()
        {
            _Log.InfoFormat("Starting {0}(typeid={1}) synchronization module {2}(id={3})", _SyncModuleConfiguration.SyncModuleType.Name, _SyncModuleConfiguration.SyncModuleType.Id, _SyncModuleConfiguration.Name, _SyncModuleConfiguration.Id);

            _Thread = new Thread(new ThreadStart(Run));
            // The flag is set before the thread starts, so Run's first loop check sees true and
            // does at least one round.
            _ContinueRunning = true;
            _Thread.Start();
        }

        public void Stop()
        {
            _Log.InfoFormat("Stopping synchronization worker for sync {0}(id={1}). Waiting for sync to finish...", _SyncModuleConfiguration.Name, _SyncModuleConfiguration.Id);

            _ContinueRunning = false;
            // Join returns only after the round in progress and its following sleep have ended.
            // With SyncInterval at 30, Stop can block for the rest of a sync plus up to 30
            // seconds.
            _Thread.Join();

            _Log.InfoFormat("Synchronization worker for sync {0}(id={1}) successfully stopped.", _SyncModuleConfiguration.Name, _SyncModuleConfiguration.Id);
        }

        public bool Active => _ContinueRunning;

        /// <summary>
        /// This is false before Start, because the thread is created only there.
        /// </summary>
        public bool ThreadRunning => _Thread == null ? false : _Thread.IsAlive;

        public void Run()
        {
            while (_ContinueRunning)
            {
                try
                {
                    // SyncInterval is read as whole seconds; for example, 30 gives new TimeSpan(0,
                    // 0, 30).
                    MultiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase(_SyncModuleConfiguration.CustomerId, () => this.Sync());
                    //ensure that the robot can be stopped in max _SyncInterval seconds (the robot would wait that time if the monitor data has not to be send)
                    //After that interval, the robot will possibly finish the sync, if there would be something to sync

                    Thread.Sleep(new TimeSpan(0, 0, _SyncModuleConfiguration.SyncInterval));
                }
                catch (Exception exc)
                {
                    // there must be no uncatched exception, because it would stop the whole robot
                    if (_SyncModuleConfiguration != null)
                    {
                        string msg = $"Uncaught exception in sync {_SyncModuleConfiguration.Name}(id={_SyncModuleConfiguration.Id})";
                        _Log.Error(msg, exc);
                    }
                    else
                    {
                        _Log.ErrorFormat("Uncaught exception in sync. Sync module configuration is null.");
                    }

                    // wait the configured interveal before the next attempt
                    Thread.Sleep(new TimeSpan(0, 0, _SyncModuleConfiguration.SyncInterval));
                }
            }
        }

        /// <summary>
        /// Errors are caught at two levels and only logged. The outer catch covers setting up the
        /// thread's session; the inner one covers the module's own Sync. Because of this, failures
        /// rarely reach the catch in Run.
        /// </summary>
        private void Sync()
        {
            try
            {
                // initialize the session for the current thread
                using (new ReadOnlySessionScope())
                {
                }

                try
                {
                    this._SyncModule.Sync();
                }
                catch (Exception ex)
                {
                    var msg = $"Uncaught exception in sync {_SyncModuleConfiguration.Name}(id={_SyncModuleConfiguration.Id})";
                    _Log.Error(msg, ex);
                }
            }
            catch (Exception ex)
            {
                var msg = $"Uncaught exception in sync {_SyncModuleConfiguration.Name}(id={_SyncModuleConfiguration.Id})";
                _Log.Error(msg, ex);
            }
        }

        public void Init(SyncModuleConfiguration _config)
        {
            _SyncModuleConfiguration = _config;

            // load the type that should be used for sychronization
            var type = Type.GetType(_config.SyncModuleType.TypeDescriptor);
            // Type.GetType returns null when the descriptor cannot be resolved, for example when
            // the assembly holding the type is not available. Init then stops with this exception
            // before any module exists.
            if (type == null)
            {
                throw new InvalidOperationException($"Cannot find module {_config.SyncModuleType.TypeDescriptor} for data synchronization. Please ensure the DLL is provided.");
            }

            // The module type needs a public parameterless constructor and must implement
            // ISyncModule, or this cast fails.
            _SyncModule = (ISyncModule)type.GetConstructor(Type.EmptyTypes).Invoke(null);

            _SyncModule.Init(_SyncModuleConfiguration);
        }

    }

}
