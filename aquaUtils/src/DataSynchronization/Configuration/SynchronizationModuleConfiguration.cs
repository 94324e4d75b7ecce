/*
 * Configuration section for one synchronization module. It holds the local customer, project,
 * folder and object type; the remote URL, project and credentials; the remote field names for ids,
 * versions, sync times, links and parents; and three nested collections of field, dictionary and
 * transition mappings. Every property reads and writes the base section store by attribute name,
 * and SetProperty can write any property by name, including those with no setter. GetTypeId
 * searches the field mappings for the fixed value given to the remote "type" field.
 * SerializeSection turns the section back into indented XML, with the remote password masked and
 * the Name attribute moved to the front.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using aqua.Dto;
using System.Configuration;

namespace aqua.Utils.DataSynchronization.Configuration
{
    public class SynchronizationModuleConfiguration : ConfigurationSection
    {
        [ConfigurationProperty("LocalCustomer")]
        public string LocalCustomer
        {
            get
            {
                return (string)this["LocalCustomer"];
            }
            set
            {
                this["LocalCustomer"] = value;
            }
        }
        [ConfigurationProperty("LocalProject")]
        public string LocalProject
        {
            get
            {
                return (string)this["LocalProject"];
            }
            set
            {
                this["LocalProject"] = value;
            }
        }

        [ConfigurationProperty("LocalFolderPath")]
        public string LocalFolderPath
        {
            get
            {
                return (string)this["LocalFolderPath"];
            }
            set
            {
                this["LocalFolderPath"] = value;
            }
        }

        [ConfigurationProperty("LocalObjectType")]
        public ObjectType LocalObjectType
        {
            get
            {
                return (ObjectType)this["LocalObjectType"];
            }
            set
            {
                this["LocalObjectType"] = value;
            }
        }

        [ConfigurationProperty("RemoteProjectName")]
        public string RemoteProjectName
        {
            get
            {
                return (string)this["RemoteProjectName"];
            }
            set
            {
                this["RemoteProjectName"] = value;
            }
        }

        [ConfigurationProperty("RemoteUrl")]
        public string RemoteUrl
        {
            get
            {
                return (string)this["RemoteUrl"];
            }
            set
            {
                this["RemoteUrl"] = value;
            }
        }
        /// <summary>
        /// Required, like Module, Name, RemoteIdField and RemoteVersionField; loading a section
        /// without it throws a ConfigurationErrorsException.
        /// </summary>
        [ConfigurationProperty("UserLogin", IsRequired = true)]
        public string UserLogin
        {
            get
            {
                return (string)this["UserLogin"];
            }
            set
            {
                this["UserLogin"] = value;
            }
        }
        [ConfigurationProperty("RemoteLogin")]
        public string RemoteLogin
        {
            get
            {
                return (string)this["RemoteLogin"];
            }
            set
            {
                this["RemoteLogin"] = value;
            }
        }
        /// <summary>
        /// Held as plain text in the section; SerializeSection replaces it with "--REMOVED--" in
        /// its output.
        /// </summary>
        [ConfigurationProperty("RemotePassword")]
        public string RemotePassword
        {
            get
            {
                return (string)this["RemotePassword"];
            }
            set
            {
                this["RemotePassword"] = value;
            }
        }

        [ConfigurationProperty("Module", IsRequired = true)]
        public string Module
        {
            get
            {
                return (string)this["Module"];
            }
            set
            {
                this["Module"] = value;
            }
        }

        [ConfigurationProperty("Name", IsRequired = true)]
        public string Name
        {
            get
            {
                return (string)this["Name"];
            }
            set
            {
                this["Name"] = value;
            }
        }

        [ConfigurationProperty("SynchronizationType", IsRequired = false)]
        public SynchronizationType SynchronizationType
        {
            get
            {
                return (SynchronizationType)this["SynchronizationType"];
            }
            set
            {
                this["SynchronizationType"] = value;
            }
        }

        /// <summary>
        /// Read-only here; code can change it through SetProperty("RemoteNotAdmin", value).
        /// </summary>
        [ConfigurationProperty("RemoteNotAdmin", IsRequired = false)]
        public bool RemoteNotAdmin
        {
            get
            {
                return (bool)this["RemoteNotAdmin"];
            }
        }

        [ConfigurationProperty("UseSameUserNames", IsRequired = false)]
        public bool UseSameUserNames
        {
            get
            {
                return (bool)this["UseSameUserNames"];
            }
            set
            {
                this["UseSameUserNames"] = value;
            }
        }


        [ConfigurationProperty("RemoteIdField", IsRequired = true)]
        public string RemoteIdField
        {
            get
            {
                return (string)this["RemoteIdField"];
            }
            set
            {
                this["RemoteIdField"] = value;
            }
        }

        [ConfigurationProperty("RemoteVersionField", IsRequired = true)]
        public string RemoteVersionField
        {
            get
            {
                return (string)this["RemoteVersionField"];
            }
            set
            {
                this["RemoteVersionField"] = value;
            }
        }

        [ConfigurationProperty("RemoteSyncTimeField", IsRequired = false)]
        public string RemoteSyncTimeField
        {
            get
            {
                return (string)this["RemoteSyncTimeField"];
            }
            set
            {
                this["RemoteSyncTimeField"] = value;
            }
        }

        [ConfigurationProperty("RemoteLinkField", IsRequired = false)]
        public string RemoteLinkField
        {
            get
            {
                return (string)this["RemoteLinkField"];
            }
            set
            {
                this["RemoteLinkField"] = value;
            }
        }

        [ConfigurationProperty("RemoteLinkUrl", IsRequired = false)]
        public string RemoteLinkUrl
        {
            get
            {
                return (string) this["RemoteLinkUrl"];
            }
            set
            {
                this["RemoteLinkUrl"] = value;
            }
        }

        [ConfigurationProperty("SynchronizationFrequency")]
        public int SynchronizationFrequency
        {
            get
            {
                return (int)this["SynchronizationFrequency"];
            }
            set
            {
                this["SynchronizationFrequency"] = value;
            }
        }

        /// <summary>
        /// Read-only like RemoteNotAdmin, and returned exactly as written, with no splitting into
        /// separate ids.
        /// </summary>
        [ConfigurationProperty("ProjectRoleIDs")]
        public string ProjectRoleIDs
        {
            get
            {
                return (string)this["ProjectRoleIDs"];
            }
        }
        
        /// <summary>
        /// Nested collection of FieldMapping children, searched by GetTypeId.
        /// </summary>
        [ConfigurationProperty("FieldMappings")]
        public FieldMappingCollection FieldMappings
        {
            get
            {
                return (FieldMappingCollection)this["FieldMappings"];
            }
            set
            {
                this["FieldMappings"] = value;
            }
        }
        /// <summary>
        /// Nested collection of dictionaries, each keyed by its LocalName.
        /// </summary>
        [ConfigurationProperty("DictionaryMappings")]
        public DictionariesCollection DictionaryMappings
        {
            get
            {
                return (DictionariesCollection)this["DictionaryMappings"];
            }
            set
            {
                this["DictionaryMappings"] = value;
            }
        }
        /// <summary>
        /// Nested collection of transition mappings, keyed by from-status and to-status.
        /// </summary>
        [ConfigurationProperty("TransitionMappings")]
        public TransitionMappingCollection TransitionMappings
        {
            get
            {
                return (TransitionMappingCollection)this["TransitionMappings"];
            }
            set
            {
                this["TransitionMappings"] = value;
            }
        }
        [ConfigurationProperty("IsSubTask", IsRequired = false)]
        public bool IsSubTask
        {
            get
            {
                return (bool)this["IsSubTask"];
            }
            set
            {
                this["IsSubTask"] = value;
            }
        }
        [ConfigurationProperty("RemoteParentField", IsRequired = false)]
        public string RemoteParentField
        {
            get
            {
                return (string)this["RemoteParentField"];
            }
            set
            {
                this["RemoteParentField"] = value;
            }
        }

        /// <summary>
        /// Goes through the base string indexer, so the key is matched against the attribute names
        /// declared on this class, such as "RemoteNotAdmin" or "ProjectRoleIDs".
        /// </summary>
        public void SetProperty(string _key, object _value)
        {
            this[_key] = _value;
        }

        public string GetTypeId()
        {
            // Scans in collection order and returns the first match, so with two "type" mappings
            // the earlier one wins. The comparison is exact and case-sensitive.
            foreach (FieldMappingElement _fme in FieldMappings)
            {
                if (_fme.RemoteItemField == "type")
                {
                    return _fme.FixedValue;
                }
            }
            // Null means no mapping targets the remote "type" field.
            return null;
        }

        public string SerializeSection()
        {
            XmlDocument doc = new XmlDocument();
            // Full mode writes every property, including ones left at their defaults, under a root
            // element named "DataSynchronization".
            doc.LoadXml(base.SerializeSection(this, "DataSynchronization", ConfigurationSaveMode.Full));

            foreach (XmlNode _xnNode in doc.ChildNodes)
            {
                // Only the top-level node named like the registered section is changed, and the
                // loop stops after the first one.
                if (_xnNode.Name.Equals(base.SectionInformation.Name))
                {
                    // The password is masked so the serialized text can be shown or stored without
                    // it.
                    _xnNode.Attributes.GetNamedItem("RemotePassword").Value = "--REMOVED--";
                    XmlAttribute _xaAttribute = doc.CreateAttribute("Name");
                    _xaAttribute.Value = this.Name;
                    // Prepend on an attribute collection removes any existing attribute with the
                    // same name, so this moves Name to the first position instead of duplicating
                    // it.
                    _xnNode.Attributes.Prepend(_xaAttribute);
                    break;
                }
            }
            StringBuilder _sbResult = new StringBuilder();
            // Two-space indent, platform line endings and no XML declaration, so the result is a
            // bare element fragment.
            XmlWriterSettings _settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "  ",
                NewLineChars = Environment.NewLine,
                NewLineHandling = NewLineHandling.Replace,
                OmitXmlDeclaration = true
            };
            // Disposing the writer flushes it into the StringBuilder; reading the builder before
            // the using block ends could miss content.
            using (XmlWriter writer = XmlWriter.Create(_sbResult, _settings))
            {
                doc.Save(writer);
            }
            return _sbResult.ToString();
        }
    }
}
