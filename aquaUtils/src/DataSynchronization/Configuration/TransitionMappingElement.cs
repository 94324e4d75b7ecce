/*
 * Links a move from one local status to another with a remote transition id. All three attributes
 * are optional, and the collection keys mappings only on the two local statuses, so
 * RemoteTransitionId plays no part in lookups.
 */
using System.Configuration;

namespace aqua.Utils.DataSynchronization.Configuration
{
    public class TransitionMappingElement : ConfigurationElement
    {
        [ConfigurationProperty("LocalStatusFrom", IsRequired = false)]
        public string LocalStatusFrom
        {
            get
            {
                return (string)this["LocalStatusFrom"];
            }
            set
            {
                this["LocalStatusFrom"] = value;
            }
        }

        [ConfigurationProperty("LocalStatusTo", IsRequired = false)]
        public string LocalStatusTo
        {
            get
            {
                return (string)this["LocalStatusTo"];
            }
            set
            {
                this["LocalStatusTo"] = value;
            }
        }

        /// <summary>
        /// Held as a string; no numeric parsing happens here.
        /// </summary>
        [ConfigurationProperty("RemoteTransitionId", IsRequired = false)]
        public string RemoteTransitionId
        {
            get
            {
                return (string)this["RemoteTransitionId"];
            }
            set
            {
                this["RemoteTransitionId"] = value;
            }
        }
    }
}
