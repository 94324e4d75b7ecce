/*
 * Bundles a list of database connections with the usages that refer to them, so one response
 * carries both. The lists are not nested; a usage matches a connection when
 * DatabaseConnectionUsage.ConnectionId equals DatabaseConnection.Id.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.ProcessEngine.Database
{
    [Serializable]
    public class DatabaseConnectionsWithUsageResponse
    {
        public DatabaseConnectionsWithUsageResponse() { }

        public DatabaseConnectionsWithUsageResponse(IList<DatabaseConnection> _connections, IList<DatabaseConnectionUsage> _usages)
        {
            Connections = _connections;
            Usages = _usages;
        }

        public virtual IList<DatabaseConnection> Connections { get; set; }
        public virtual IList<DatabaseConnectionUsage> Usages { get; set; }
    }
}
