// Small stand-in for the Unity.Configuration library, written from the project's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Xml.Linq;
using Unity;
using Unity.Lifetime;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>
    /// Configures a container from the &lt;unity&gt; section. Understood:
    /// &lt;alias alias="" type=""/&gt; and, in &lt;container name=""&gt;, &lt;register type="" mapTo="" name=""&gt;
    /// with an optional &lt;lifetime type="" value="" typeConverter=""/&gt; (type: singleton, transient, perthread,
    /// external, hierarchical or a LifetimeManager type; with a typeConverter the manager is made from value by it).
    /// </summary>
    public static class UnityContainerExtensions
    {
        /// <summary>
        /// Applies the default (unnamed) container of the "unity" section; a missing section leaves the container empty.
        /// </summary>
        public static IUnityContainer LoadConfiguration(this IUnityContainer container)
        {
            return LoadConfiguration(container, "");
        }

        /// <summary>
        /// Applies the named container of the "unity" section.
        /// </summary>
        public static IUnityContainer LoadConfiguration(this IUnityContainer container, string containerName)
        {
            UnityConfigurationSection section = ConfigurationManager.GetSection(UnityConfigurationSection.SectionName) as UnityConfigurationSection;
            if (section == null || section.Xml == null)
                return container;
            return LoadConfiguration(container, section.Xml, containerName);
        }

        /// <summary>
        /// Applies the named container of the given &lt;unity&gt; element.
        /// </summary>
        public static IUnityContainer LoadConfiguration(this IUnityContainer container, XElement unityElement, string containerName)
        {
            Dictionary<string, string> aliases = unityElement.Descendants().Where(e => e.Name.LocalName == "alias")
                .ToDictionary(a => (string)a.Attribute("alias"), a => (string)a.Attribute("type"));

            XElement containerElement = Children(unityElement, "container")
                .FirstOrDefault(c => ((string)c.Attribute("name") ?? "") == (containerName ?? ""));
            if (containerElement == null)
                return container;

            foreach (XElement register in Children(containerElement, "register"))
            {
                Type from = ResolveType((string)register.Attribute("type"), aliases);
                string mapTo = (string)register.Attribute("mapTo");
                Type to = mapTo == null ? from : ResolveType(mapTo, aliases);
                string name = (string)register.Attribute("name");
                ITypeLifetimeManager lifetime = CreateLifetimeManager(Children(register, "lifetime").FirstOrDefault(), aliases);
                container.RegisterType(from, to, name, lifetime);
            }
            return container;
        }

        /// <summary>
        /// Child elements by local name, with or without the unity schema namespace.
        /// </summary>
        private static IEnumerable<XElement> Children(XElement parent, string localName)
        {
            return parent.Elements().Where(e => e.Name.LocalName == localName);
        }

        private static ITypeLifetimeManager CreateLifetimeManager(XElement lifetimeElement, Dictionary<string, string> aliases)
        {
            if (lifetimeElement == null)
                return null;
            string typeName = (string)lifetimeElement.Attribute("type");
            string value = (string)lifetimeElement.Attribute("value");
            string converterName = (string)lifetimeElement.Attribute("typeConverter");

            switch ((typeName ?? "").ToLowerInvariant())
            {
                case "singleton":
                case "containercontrolledlifetimemanager":
                    return new ContainerControlledLifetimeManager();
                case "transient":
                case "transientlifetimemanager":
                    return new TransientLifetimeManager();
                case "perthread":
                case "perthreadlifetimemanager":
                    return new PerThreadLifetimeManager();
                case "external":
                case "externallycontrolledlifetimemanager":
                    return new ExternallyControlledLifetimeManager();
                case "hierarchical":
                case "hierarchicallifetimemanager":
                    return new HierarchicalLifetimeManager();
            }

            object manager;
            if (converterName != null)
            {
                TypeConverter converter = (TypeConverter)Activator.CreateInstance(ResolveType(converterName, aliases));
                manager = converter.ConvertFrom(value);
            }
            else
            {
                Type managerType = ResolveType(typeName, aliases);
                manager = value == null ? Activator.CreateInstance(managerType) : Activator.CreateInstance(managerType, value);
            }
            ITypeLifetimeManager typeLifetimeManager = manager as ITypeLifetimeManager;
            if (typeLifetimeManager == null)
                throw new ConfigurationErrorsException("Lifetime manager " + manager + " cannot be used for type registrations");
            return typeLifetimeManager;
        }

        private static Type ResolveType(string typeName, Dictionary<string, string> aliases)
        {
            if (typeName == null)
                throw new ConfigurationErrorsException("A type is missing in the unity configuration");
            string aliased;
            if (aliases.TryGetValue(typeName, out aliased))
                typeName = aliased;
            Type type = Type.GetType(typeName, false);
            if (type == null)
                throw new ConfigurationErrorsException("Type '" + typeName + "' of the unity configuration cannot be loaded");
            return type;
        }
    }
}
