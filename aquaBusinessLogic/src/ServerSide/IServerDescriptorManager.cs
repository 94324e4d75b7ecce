using aqua.Dto;

namespace aqua.BusinessLogic.ServerSide
{
	/// <summary>
	/// This is the single entry point for the server descriptor.
	/// </summary>
	public interface IServerDescriptorManager
	{
		/// <summary>
		/// Diese Methode dient nur zur einfachen Darstellung der Freigabenutzungen.
		/// Fetchiert im Hintergrund einen vollständig mit Properties gefüllten Descriptor.
		/// </summary>
		AquaServerDescriptor GetServerDescriptor();
	}
}
