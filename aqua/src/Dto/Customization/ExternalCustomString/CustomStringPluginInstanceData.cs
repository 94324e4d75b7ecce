using System;

namespace aqua.Dto.Customization.ExternalCustomString
{
    /// <summary>
    /// A request to run a custom string plugin for a field of an item in a project.
    /// </summary>
    [Serializable]
    public class CustomStringPluginInstanceData
    {
        public virtual int ProjectId { get; set; }

        public virtual string PluginName { get; set; }
    }
}
