/*
 * Strips characters that XML cannot carry from strings, and deserializes XML text while keeping
 * whitespace.
 */
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace aqua.Utils
{
    /// <summary>
    /// Implements serialization/deserialization functions for XML
    /// </summary>
    public static class XmlHelper
    {
        public static string SanitizeXmlString(string xml)
        {
            if (xml == null)
            {
                return null;
            }

            StringBuilder buffer = new StringBuilder(xml.Length);

            foreach (char character in xml)
            {
                if (IsLegalXmlChar(character))
                {
                    buffer.Append(character);
                }
            }

            return buffer.ToString();
        }

        public static bool IsLegalXmlChar(char character)
        {
            // Tab, line feed, carriage return and the ranges 0x20–0xD7FF and 0xE000–0xFFFD pass;
            // other control characters, surrogate code units, 0xFFFE and 0xFFFF return false.
            int value = character;
            return
                (
                     value == 0x9 /* == '\t' == 9   */          ||
                     value == 0xA /* == '\n' == 10  */          ||
                     value == 0xD /* == '\r' == 13  */          ||
                    (value >= 0x20 && value <= 0xD7FF) ||
                    (value >= 0xE000 && value <= 0xFFFD) ||
                    (value >= 0x10000 && value <= 0x10FFFF)
                );
        }

        /// <summary>
        /// Preserve all spaces, otherwise hyperlinks with more than 3 underscores lead to an exception
        /// </summary>
        public static object DeserializeFromXMLPreserveSpaces(this XmlSerializer _xmlSerializer, string _xml)
        {
            // Null and empty input return null without creating a reader.
            return (_xml == null || _xml == "") ? null : 
                Deserialize(_xmlSerializer, _xml);

            static object Deserialize(XmlSerializer serializer, string xml)
            {
                using StringReader str = new StringReader(xml);
                XmlReaderSettings settings = new XmlReaderSettings();
                // With IgnoreWhitespace false, whitespace-only text nodes are kept, so the
                // serializer sees the text exactly as written.
                settings.IgnoreWhitespace = false;
                using XmlReader read = XmlReader.Create(str, settings);
                return serializer.Deserialize(read);
            }
        }
    }
}
