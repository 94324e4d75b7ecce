using System;
using System.IO;
using System.Linq;
using aqua.Dto.Interfaces;

namespace aqua.Dto
{
    /// <summary>
    /// A defect. Its description holds its enclosures (see <see cref="dsDefectEnclosures"/>) as XML.
    /// </summary>
    [Serializable]
    public class Defect : aquaBaseObject, IAttachable, IObjectWithId
    {
        public Defect()
        {
            ObjectType = ObjectType.Defect;
        }

        public virtual bool HasMindMap { get; set; }

        public virtual string FoundBuild { get; set; }

        public virtual string ImplementedIn { get; set; }

        /// <summary>
        /// The enclosures read from the description; empty if there is no description.
        /// </summary>
        public virtual dsDefectEnclosures GetEnclosures()
        {
            dsDefectEnclosures enclosures = new dsDefectEnclosures();
            if (!string.IsNullOrEmpty(Description))
            {
                using (StringReader reader = new StringReader(Description))
                {
                    enclosures.ReadXml(reader);
                }
            }
            return enclosures;
        }

        /// <summary>
        /// Writes the enclosures as the description; the plain-text description becomes the plain
        /// texts of the enclosures joined with blanks.
        /// </summary>
        public virtual void SetEnclosures(dsDefectEnclosures _enclosures)
        {
            using (StringWriter writer = new StringWriter())
            {
                _enclosures.WriteXml(writer);
                Description = writer.ToString();
            }
            PlainTextDescription = string.Join(" ", _enclosures.Enclosures.Where(e => !e.IsPlainTextNull()).Select(e => e.PlainText));
        }
    }
}
