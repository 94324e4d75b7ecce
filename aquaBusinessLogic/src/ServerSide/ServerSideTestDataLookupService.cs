using aqua.Services.Lookup;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// The test data lookup that new automated and bulk executions are created with on the server.
    /// </summary>
    public class ServerSideTestDataLookupService : ITestDataLookupService
    {
    }
}
