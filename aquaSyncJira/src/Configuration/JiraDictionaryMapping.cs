/*
 * Configuration for one dictionary mapping, read and written with XmlSerializer: a dictionary
 * type, two flags and the list of value pairs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace aqua.SyncJira.Configuration
{
    [System.SerializableAttribute()]
    public class JiraDictionaryMapping
    {
        /// <summary>
        /// XmlSerializer calls this constructor before it reads. A mapping whose XML lacks these
        /// attributes or elements keeps the Default type, false flags and an empty list.
        /// </summary>
        public JiraDictionaryMapping()
        {
            this.JiraDictionaryType = JiraDictionaryType.Default;
            MultiChoice = false;
            JiraSprint = false;
            JiraDictionaryElementMappings = new List<JiraDictionaryElementMapping>();
        }

        [XmlAttribute()]
        public JiraDictionaryType JiraDictionaryType { get; set; }

        [XmlAttribute()]
        public Boolean MultiChoice { get; set; }

        [XmlAttribute()]
        public Boolean JiraSprint { get; set; }

        /// <summary>
        /// With XmlElement and no wrapper, each pair is written as a repeated
        /// JiraDictionaryElementMapping child directly under the mapping element.
        /// </summary>
        [XmlElement("JiraDictionaryElementMapping")]
        public List<JiraDictionaryElementMapping> JiraDictionaryElementMappings { get; set; }
    }
}
