/*
 * Per-object-type working view of import/export options. It splits the configured fields into
 * three groups: plain fields wrapped for processing, special fields kept as raw holders, and
 * sub-item fields grouped by special field type. Items and ItemsWithAttachment carry this sheet's
 * report items.
 */
using aqua.Dto;
using aqua.Dto.Export;
using aqua.Dto.Reports;
using aqua.Dto.Utils;
using aqua.DataAccess;
using System.Collections.Generic;
using System.Linq;

namespace aqua.BusinessLogic.ServerSide.Objects.ImportExport
{
    public class ImportExportWorkSheetWorkSpace
    {
        public ObjectType ObjectType => Options.ObjectType;
        public ImportExportObjectTypeOptions Options { get; set; }
        public IEnumerable<ReportItem> Items { get; set; }
        public List<ReportItem> ItemsWithAttachment { get; } = new List<ReportItem>();
        public ImportExportFieldWorkSpace IdField { get; set; }
        public IEnumerable<ImportExportFieldWorkSpace> Fields { get; }
        public IEnumerable<ImportExportFieldHolder> SpecialFields { get; }
        public Dictionary<ImportExportSpecialFieldType, List<ImportExportFieldWorkSpace>> SubItems { get; }

        /// <summary>
        /// Options must be set first, because ObjectType, used while wrapping fields, reads
        /// Options.ObjectType. First throws InvalidOperationException when no plain field is named
        /// ImportHelper.IdProperty, so every sheet needs an id field.
        /// </summary>
        public ImportExportWorkSheetWorkSpace(ImportExportObjectTypeOptions options, IAttachmentDataManager attachmentDataManager)
        {
            Options = options;

            Fields = options.Fields.Where(a => !a.IsSubItemField && !a.IsSpecialField).Select(a => new ImportExportFieldWorkSpace(a, ObjectType, attachmentDataManager)).ToList();
            IdField = Fields.First(a => a.Name == ImportHelper.IdProperty);

            SpecialFields = options.Fields.Where(a => a.IsSpecialField && !a.IsSubItemField).ToList();

            // Each distinct sub-item type becomes a key. Its list holds every field in the full
            // option list with that SpecialFieldType, each wrapped with the special field type in
            // place of ObjectType.
            var sf = options.Fields.Where(a => a.IsSubItemField).Select(a => a.SpecialFieldType).Distinct();
            SubItems = sf.ToDictionary(a => a, a => options.Fields.Where(b => b.SpecialFieldType == a).Select(c => new ImportExportFieldWorkSpace(c, a, attachmentDataManager)).ToList());
        }
    }
}
