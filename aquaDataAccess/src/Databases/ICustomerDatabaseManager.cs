using System.Configuration;
using System.Runtime.Remoting.Messaging;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;
using aqua.Exceptions;

namespace aqua.DataAccess.Databases
{
    /// <summary>
    /// The customer of the current call context and whether customers have databases of their own.
    /// </summary>
    public interface ICustomerDatabaseManager
    {
        int CustomerIdInCallContext { get; set; }
        int? CustomerIdInCallContextNoCheck { get; set; }
        bool SupportsSeparateCustomerDatabases { get; }
    }
}
