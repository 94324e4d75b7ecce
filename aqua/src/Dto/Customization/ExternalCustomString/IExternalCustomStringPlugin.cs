using aqua.Dto.RightsManagement;

namespace aqua.Dto.Customization.ExternalCustomString
{
    /// <summary>
    /// A plugin that computes custom strings (field values) on the server.
    /// </summary>
    public interface IExternalCustomStringPlugin
    {
        /// <summary>
        /// Name and methods of the plugin.
        /// </summary>
        ExternalCustomStringPluginDescriptor GetDescriptor();

        /// <summary>
        /// Runs the plugin for one field with the rights of the calling user.
        /// </summary>
        object Execute(CustomStringPluginInstanceData _data, UserRightsInCustomer _userRights);
    }
}
