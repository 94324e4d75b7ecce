/*
 * Deserializes a layout held as a string by encoding it into an in-memory stream and passing it to
 * the DevExpress XML serializer with the fixed root name AquaLayoutControl.
 */
using System.IO;
using System.Text;
using DevExpress.Utils.Serializing;
using DevExpress.Utils.Serializing.Helpers;

namespace aqua.Utils.Layout
{
    public class LayoutXmlXtraSerializer : XmlXtraSerializer
    {
        public IXtraPropertyCollection DeserializeLayout(string _xml)
        {
            // Null input returns null instead of throwing. The string is encoded as UTF-32 bytes
            // before it is read.
            if(_xml == null) return null;
            using (var ms = new MemoryStream(Encoding.GetEncoding("utf-32").GetBytes(_xml)))
            {
                ms.Seek(0, SeekOrigin.Begin);
                return Deserialize(ms, "AquaLayoutControl", null);
            }
        }
    }
}
