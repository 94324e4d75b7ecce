/*
 * Sync log entry made of a title, log text, exception text and error code, all strings,
 * round-tripped through XML. ToXml writes it without xsi and xsd namespace declarations. FromXml
 * turns null or empty input into an empty instance and otherwise deserializes, so malformed XML
 * makes Deserialize throw InvalidOperationException.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace aqua.SyncJira.Dto.SyncDataXml
{
	[System.SerializableAttribute()]
	public class SyncLog
	{
		public String Title { get; set; }

		public String Log { get; set; }

		public string Exception { get; set; }

		public String ErrorCode { get; set; }

		public String ToXml()
		{
			XmlSerializer _xmlSerializer = new XmlSerializer(typeof(SyncLog));

			StringBuilder _sb = new StringBuilder();
			StringWriter _writer = new StringWriter(_sb);
			XmlSerializerNamespaces _namespace = new XmlSerializerNamespaces();
			_namespace.Add("", "");
			_xmlSerializer.Serialize(_writer, this, _namespace);

			var result = _sb.ToString();
			return result;
		}

        public static SyncLog FromXml(string _xml)
        {
            if (_xml == null || _xml.Length == 0)
            {
                return new SyncLog();
            }

            using (StringReader _reader = new StringReader(_xml))
            {
                XmlSerializer _xmlSerializer = new XmlSerializer(typeof(SyncLog));
                var result = (SyncLog)_xmlSerializer.Deserialize(_reader);
                return result;
            }
        }
    }
}
