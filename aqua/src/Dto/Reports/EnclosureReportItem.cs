using System;
using aqua.Dto.Customization;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// One enclosure (note, description, replication procedure, resolution) of a defect in a report, copied
    /// from the defect's enclosure data set.
    /// </summary>
    [Serializable]
    public class EnclosureReportItem
    {
        [NonSerialized]
        private IReportItemResolver _Resolver;

        public EnclosureReportItem()
        {
        }

        /// <summary>
        /// Copies the row; empty columns stay null (0 for numbers).
        /// </summary>
        public EnclosureReportItem(dsDefectEnclosures.EnclosuresRow _row, int _index)
        {
            Index = _index;
            EnclosureId = _row.IsNull("Id") ? 0 : _row.Id;
            EnclosureTypeValue = _row.IsNull("EnclosureType") ? 0 : _row.EnclosureType;
            Text = _row.IsTextNull() ? null : _row.Text;
            PlainText = _row.IsPlainTextNull() ? null : _row.PlainText;
            Date = _row.IsNull("DateX") ? (DateTime?)null : _row.DateX;
            DateText = _row.IsNull("DateText") ? null : _row.DateText;
            EditorName = _row.IsEditorNameNull() ? null : _row.EditorName;
            EditorId = _row.IsNull("EditorId") ? 0 : _row.EditorId;
        }

        public virtual void SetResolver(IReportItemResolver _resolver)
        {
            _Resolver = _resolver;
        }

        /// <summary>
        /// Position of the enclosure in the defect (0-based).
        /// </summary>
        public virtual int Index { get; set; }

        public virtual int EnclosureId { get; set; }

        /// <summary>
        /// The enclosure type as stored (see <see cref="Dto.EnclosureType"/>).
        /// </summary>
        public virtual int EnclosureTypeValue { get; set; }

        /// <summary>
        /// Display name of the enclosure type.
        /// </summary>
        public virtual string EnclosureType
        {
            get
            {
                var type = (Dto.EnclosureType)EnclosureTypeValue;
                return _Resolver != null ? _Resolver.GetEnclosureTypeName(type) : type.ToString();
            }
        }

        [Property(PropertyType = AquaElementPropertyType.Text, PlainTextProperty = nameof(PlainText))]
        public virtual string Text { get; set; }

        public virtual string PlainText { get; set; }

        public virtual DateTime? Date { get; set; }

        public virtual string DateText { get; set; }

        public virtual string EditorName { get; set; }

        public virtual int EditorId { get; set; }
    }
}
