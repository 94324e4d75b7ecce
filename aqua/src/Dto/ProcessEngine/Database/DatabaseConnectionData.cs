/*
 * Holds the connection string and credentials for a database connection and converts them to and
 * from XML with XmlSerializer. DatabaseConnection keeps only that XML text and calls ToXml and
 * FromXml on each use of its ConnectionData property.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace aqua.Dto.ProcessEngine.Database
{
    /// <summary>How an agent connects to a database for a database process element.</summary>
    [Serializable]
    public class DatabaseConnectionData : IDatabaseConnectionData
    {
        public virtual string ConnectionString { get; set; }
        public virtual string UserName { get; set; }
        public virtual string Password { get; set; }
        /// <summary>Password in the old encrypted form, read only for migration.</summary>
        public virtual string CryptedPassword { get; set; }

        /// <summary>
        /// XmlSerializer writes every public read-write property, Password and CryptedPassword
        /// included, as they are at the time of the call.
        /// </summary>
        public virtual string ToXml()
        {
            var serializer = new XmlSerializer(typeof(DatabaseConnectionData));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        public static DatabaseConnectionData FromXml(string _xml)
        {
            // Null or empty input gives a new instance with all properties null instead of an
            // error; malformed XML makes Deserialize throw.
            if (string.IsNullOrEmpty(_xml))
            {
                return new DatabaseConnectionData();
            }
            var serializer = new XmlSerializer(typeof(DatabaseConnectionData));
            using (var reader = new StringReader(_xml))
            {
                return (DatabaseConnectionData)serializer.Deserialize(reader);
            }
        }
    }
}
