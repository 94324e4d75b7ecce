using System;
using System.Collections.Generic;

namespace aqua.Dto.Customization.ExternalCustomString
{
    /// <summary>
    /// What a custom string plugin offers: its name and its methods.
    /// </summary>
    [Serializable]
    public class ExternalCustomStringPluginDescriptor
    {
        public virtual string PluginName { get; set; }

        public virtual IList<CustomStringPluginData> Methods { get; set; } = new List<CustomStringPluginData>();
    }
}
