/*
 * Holds OAuth client settings as XML attributes, including a header name, its prefix, and an
 * optional extra header with its value. The properties have no defaults, so any attribute absent
 * from the XML leaves its property null.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace aqua.SyncJira.Configuration
{
    [Serializable]
    public class JiraOauthConfiguration
    {
        [XmlAttribute()]
        public string ClientId { get; set; }

        [XmlAttribute()]
        public string ClientSecret { get; set; }

        [XmlAttribute()]
        public string TenantId { get; set; }

        [XmlAttribute()]
        public string Authority { get; set; }

        [XmlAttribute()]
        public string Scope { get; set; }

        [XmlAttribute()]
        public string TokenHeader { get; set; }

        [XmlAttribute()]
        public string TokenHeaderPrefix { get; set; }

        [XmlAttribute()]
        public string ExtraHeader { get; set; }

        [XmlAttribute()]
        public string ExtraHeaderValue { get; set; }
    }
}
