using aqua.Dto;
using aqua.Services;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// A <see cref="IAquaServerDescriptorAccessor"/> that retrieves its information from a server descriptor manager.
    /// </summary>
    public class ServerAquaServerDescriptorAccessor : IAquaServerDescriptorAccessor
    {
        /// <summary>
        /// No descriptor is stored; each read asks the manager.
        /// </summary>
        private readonly IServerDescriptorManager _serverDescriptorManager;

        public ServerAquaServerDescriptorAccessor(IServerDescriptorManager serverDescriptorManager)
        {
            _serverDescriptorManager = serverDescriptorManager;
        }

        /// <summary>
        /// Returns whatever the manager returns at the time of each read.
        /// </summary>
        public AquaServerDescriptor ServerDescriptor => _serverDescriptorManager.GetServerDescriptor();
    }
}
