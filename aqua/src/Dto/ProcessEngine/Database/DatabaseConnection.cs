using System;
using System.IO;
using System.Xml.Serialization;

namespace aqua.Dto.ProcessEngine.Database
{
    [Serializable]
    public class DatabaseConnection
    {
        public virtual int Id { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual string Name { get; set; }
        public virtual bool InRecycleBin { get; set; }
        /// <summary>Whether the stored password has been moved to the current encryption.</summary>
        public virtual bool IsMigrated { get; set; }
        /// <summary>The connection data as stored (XML of DatabaseConnectionData).</summary>
        public virtual string ConnectionDataXml { get; set; }

        /// <summary>The connection data read from ConnectionDataXml (a new empty one if there is none).</summary>
        public virtual DatabaseConnectionData ConnectionData
        {
            get { return DatabaseConnectionData.FromXml(ConnectionDataXml); }
            set { ConnectionDataXml = value?.ToXml(); }
        }
    }
}
