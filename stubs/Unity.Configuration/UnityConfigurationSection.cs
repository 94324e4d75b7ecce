// Small stand-in for the Unity.Configuration library, written from the project's callers.
using System.Configuration;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>
    /// The &lt;unity&gt; configuration section, declared as
    /// &lt;section name="unity" type="Microsoft.Practices.Unity.Configuration.UnityConfigurationSection, Unity.Configuration"/&gt;.
    /// It keeps the section's XML; <see cref="UnityContainerExtensions.LoadConfiguration(global::Unity.IUnityContainer)"/> reads it.
    /// </summary>
    public class UnityConfigurationSection : ConfigurationSection
    {
        public const string SectionName = "unity";

        /// <summary>
        /// The &lt;unity&gt; element as read from the configuration file.
        /// </summary>
        public XElement Xml { get; private set; }

        protected override void DeserializeSection(XmlReader reader)
        {
            reader.MoveToContent();
            Xml = XElement.Load(reader.ReadSubtree());
        }
    }
}
