using System;

namespace aqua.Dto.Customization.ExternalCustomString
{
    /// <summary>
    /// A method of a custom string plugin, as a field of a template refers to it.
    /// </summary>
    [Serializable]
    public class CustomStringPluginData
    {
        public virtual string PluginName { get; set; }

        public virtual string MethodName { get; set; }
    }
}
