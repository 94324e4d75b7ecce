using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace aqua.Dto
{
    /// <summary>
    /// Base of every element that crosses the remoting boundary or is stored as XML.
    /// </summary>
    [Serializable]
    public class aquaElement
    {
        /// <summary>
        /// Writes this element (its public fields and properties) as XML with the XmlSerializer of
        /// its runtime type.
        /// </summary>
        public virtual string ToXml()
        {
            XmlSerializer serializer = new XmlSerializer(GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        /// <summary>
        /// A deep copy of the element (by binary serialization), as T; null if the element is
        /// no T.
        /// </summary>
        public virtual T Clone<T>() where T : class
        {
            return aqua.Utils.CloneHelper.Clone<aquaElement>(this) as T;
        }

        /// <summary>
        /// Reads an element written by <see cref="ToXml"/>. A null or empty string gives null.
        /// </summary>
        public static T FromXml<T>(string _xml) where T : class
        {
            if (string.IsNullOrEmpty(_xml))
            {
                return null;
            }
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(_xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
