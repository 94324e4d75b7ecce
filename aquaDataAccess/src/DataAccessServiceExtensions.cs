/*
 * Wires the data-access layer into a Microsoft dependency-injection container. AddDataAccess first
 * registers NHibernate session and context services, then attachment storage, caches, data
 * managers and the database configuration. Each entry is only a registration, so constructors and
 * factory lambdas run when a service is first resolved, not here. Singleton registrations yield
 * one shared object per container, and transient ones yield a fresh object on every resolution.
 */
using aqua.DataAccess.Attachments;
using aqua.DataAccess.BlobStorage;
using aqua.DataAccess.Caching;
using aqua.DataAccess.DataFetch;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace aqua.DataAccess {
    [ExcludeFromCodeCoverage]                   // no business logic
    public static class DataAccessServiceExtensions {
        /// <summary>
        /// Call once while building the container; registering twice adds duplicate entries, and
        /// the container normally resolves the last registration.
        /// </summary>
        public static void AddDataAccess ( this IServiceCollection services ) {
            // Called as a plain static method, so the extension form on AddNHibernateSupport is
            // not needed for this call.
            AddNHibernateSupport ( services );
            services.AddAttachmentStorage ( ConfigurationManager.AppSettings );
            // These factories return each cache's existing static instance instead of constructing
            // one, so code that uses the static property and code that gets the cache through the
            // container share the same object.
            services.AddSingleton<IAgentCustomerIdCache> ( _ => AgentCustomerIdCache.Instance );
            services.AddSingleton<ICustomerCache> ( _ => CustomerCache.Singleton );
            services.AddSingleton<IAgentStatusManager> ( _ => AgentStatusManager.Instance );
            services.AddSingleton<IEagerCachesInitializer, EagerCachesInitializer> ();
            // One cache per database: resolved anew so that the current database's instance is handed out.
            services.AddTransient<IProjectCache> ( _ => ProjectCache.Instance );
            services.AddSingleton<IDataAccessCachesAccessor, DataAccessCachesAccessor> ();
            services.AddSingleton<IAgileDataManager, AgileDataManager> ();
            services.AddSingleton<IBaseObjectDataFetchManagerAccessor, BaseObjectDataFetchManagerAccessor> ();
            services.AddSingleton<IBaseObjectDataManager, BaseObjectDataManager> ();
            services.AddSingleton<IBaseObjectReader, BaseObjectReader> ();
            services.AddSingleton<ICustomerDatabaseManager, CustomerDatabaseManager> ();
            services.AddSingleton<IDependencyDataManager, DependencyDataManager> ();
            services.AddSingleton<IRightsManagementDataManager, RightsManagementDataManager> ();
            services.AddSingleton<ITestCaseDataManager, TestCaseDataManager> ();
            // Transient data managers get a new instance per resolution, unlike the singletons
            // around them.
            services.AddTransient<ITestScenarioDataManager, TestScenarioDataManager> ();
            services.AddSingleton<IUserDataManager, UserDataManager> ();
            services.AddSingleton<IComputedFieldsManager, ComputedFieldsManager> ();
            services.AddTransient<ISynchronizationDataManager, SynchronizationDataManager> ();
            services.AddTransient<INotificationDataManager, NotificationDataManager> ();
            services.AddSingleton<IAttachmentDataManager, AttachmentDataManager> ();
            services.AddTransient<IProcessEngineDataManager, ProcessEngineDataManager> ();
            services.AddTransient<IProcessEngineQueueDataManager, ProcessEngineQueueDataManager> ();
            services.AddTransient<ITemporaryUploadDataManager, TemporaryUploadDataManager> ();
            services.AddSingleton<IBlobStorageFactory, BlobStorageFactory> ();
            services.AddSingleton<ITestJobExecutionCustomFieldDataManager, TestJobExecutionCustomFieldDataManager>();
            services.AddSingleton<IProjectBaseObjectsDataManager, ProjectBaseObjectsDataManager>();
            services.AddSingleton<IRelationDataManager, RelationDataManager>();
            services.AddSingleton<IProjectDataManager, ProjectDataManager>();


            // The factory runs on first resolution of IDBConfig, so a bad or missing setting
            // surfaces then rather than at startup registration.
            services.AddSingleton<IDBConfig> ( provider => {
                string connectionString = ConfigurationManager.AppSettings [ "Database" ];

                // Parsing ignores case and is checked before the connection string, so if both
                // settings are bad this error is the one reported; a missing setting also fails
                // here.
                if ( !Enum.TryParse<DBType> ( ConfigurationManager.AppSettings [ "DatabaseType" ], true, out DBType dbType ) ) {
                    throw new DataAccessException ( "Could not parse the database type configuration" );
                }

                // A null, empty or whitespace-only "Database" setting is rejected.
                if ( string.IsNullOrWhiteSpace ( connectionString ) ) {
                    throw new InvalidOperationException ( "The connection string for the default database is not set" );
                }
                return new DBConfig {
                    DatabaseType = dbType,
                    ConnectionString = connectionString
                };
            } );
        }

        private static void AddNHibernateSupport ( this IServiceCollection services ) {
            // Built by an explicit factory that pulls its three dependencies from the container;
            // registration order is irrelevant because they are resolved lazily, which is why the
            // call-context helper can be registered after this entry.
            services.AddSingleton<IMultiCustomerDatabaseIterator> ( sp
                => new MultiCustomerDatabaseIterator (
                    sp.GetRequiredService<ICustomerCache> (),
                    sp.GetRequiredService<ICustomerDatabaseManager> (),
                    sp.GetRequiredService<INHibernateCallContextHelper> ()
                )
            );

            services.AddSingleton<INHibernateCallContextHelper, NHibernateCallContextHelper> ();
            services.AddSingleton<INHibernateConfigHelper, NHibernateConfigHelper> ();
            services.AddSingleton<INHibernateSessionFactoryProvider, NHibernateSessionFactoryProvider> ();
            services.AddSingleton<INHibernateSessionProvider, NHibernateSessionProvider> ();
            services.AddSingleton<ISessionScopeProvider, SessionScopeProvider> ();
            // The helper is constructed by hand with the shared call-context helper, so it uses
            // the same singleton as the database iterator.
            services.AddSingleton<INHibernateHelper> ( sp => new NHibernateHelper ( sp.GetRequiredService<INHibernateCallContextHelper> () ) );
        }
    }
}
