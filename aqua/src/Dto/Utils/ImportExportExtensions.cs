using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using aqua.Utils;

namespace aqua.Dto.Utils
{
    public static class ImportExportExtensions
    {
        /// <summary>The worksheet name of an item type in an export/import file (the item type name in the culture).</summary>
        public static string GetWorksheetName(this ObjectType _objectType, CultureInfo _culture)
        {
            return UtilStrings.ResourceManager.GetString("Global" + _objectType, _culture) ?? _objectType.ToString();
        }

        /// <summary>
        /// The rich text an export wrote for a field of the item with the import key:
        /// entry "{path}.{field}.rtf" (or .html). Null if the archive has no such entry.
        /// </summary>
        public static string ReadRtfFromZip(Dictionary<string, List<ZipArchiveEntry>> _archivesByFormattedId, ObjectType _objectType, string _importKey, string _fieldName)
        {
            return ReadEntry(_archivesByFormattedId, GetArchiveKey(_importKey, _objectType), "." + _fieldName);
        }

        /// <summary>
        /// The rich text of a field of a sub item (test step, enclosure, ...): entry
        /// "{path}.{subItemType}.{index+1:d3}.{field}.rtf" (or .html), _subItemIndex counting from 0.
        /// </summary>
        public static string ReadRtfFromZip(Dictionary<string, List<ZipArchiveEntry>> _archivesByFormattedId, ObjectType _objectType, string _importKey, string _subItemType, int _subItemIndex, string _fieldName)
        {
            return ReadEntry(_archivesByFormattedId, GetArchiveKey(_importKey, _objectType), string.Format(".{0}.{1:d3}.{2}", _subItemType, _subItemIndex + 1, _fieldName));
        }

        /// <summary>
        /// The key of an item's entries in an export archive, its formatted id: an import key that
        /// is the plain id of the Id column (1) gives the formatted id (RQ000001).
        /// </summary>
        public static string GetArchiveKey(string _importKey, ObjectType _objectType)
        {
            int id;
            return int.TryParse(_importKey, out id) ? aquaThinBaseObject.FormatId(id, _objectType) : _importKey;
        }

        /// <summary>
        /// The whole (uncompressed) content of an archive entry.
        /// </summary>
        public static byte[] GetArchiveContent(this ZipArchiveEntry _entry)
        {
            using (Stream stream = _entry.Open())
            using (var content = new MemoryStream())
            {
                stream.CopyTo(content);
                return content.ToArray();
            }
        }

        /// <summary>
        /// The text an export writes into a cell for a property value: null stays null, line breaks
        /// become the "\n" breaks used inside a cell (no "\r").
        /// </summary>
        public static string ToExcelString(this object _value)
        {
            if (_value == null)
            {
                return null;
            }
            return Convert.ToString(_value, CultureInfo.CurrentCulture).Replace("\r", "");
        }

        private static string ReadEntry(Dictionary<string, List<ZipArchiveEntry>> _archivesByFormattedId, string _importKey, string _suffix)
        {
            List<ZipArchiveEntry> entries;
            if (_archivesByFormattedId == null || _importKey == null || !_archivesByFormattedId.TryGetValue(_importKey, out entries))
            {
                return null;
            }
            var entry = entries.FirstOrDefault(e => e.FullName.EndsWith(_suffix + ".rtf", StringComparison.OrdinalIgnoreCase)
                || e.FullName.EndsWith(_suffix + ".html", StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                return null;
            }
            using (var reader = new StreamReader(entry.Open()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
