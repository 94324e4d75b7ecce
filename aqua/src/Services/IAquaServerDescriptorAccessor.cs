using aqua.Dto;

namespace aqua.Services
{
    /// <summary>
    /// Gives the descriptor of this server (its settings) to code that needs it.
    /// </summary>
    public interface IAquaServerDescriptorAccessor
    {
        AquaServerDescriptor ServerDescriptor { get; }
    }
}
