/*
 * Stored export settings of a project: what to take (a folder, optionally recursive, or listed
 * ids), which item types and columns go in, in which culture and format, and which header lines
 * appear; DataLostDuringExport reports text that had to be cut.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.Export
{
    [Serializable]
    public class ExportOptions
    {
        /// <summary>Stored export settings of a project.</summary>
        public virtual int Id { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual string Name { get; set; }
        public virtual int FolderId { get; set; }
        public virtual bool Recursive { get; set; }
        /// <summary>
        /// Explicit item ids, used alongside FolderId and Recursive.
        /// </summary>
        public virtual IList<int> ObjectIds { get; set; }
        public virtual string CultureName { get; set; }
        /// <summary>
        /// Format used when no other is chosen; with implicit enum values the default is Xls (0).
        /// </summary>
        public virtual ExportImportFileFormat DefaultExportFileFormat { get; set; }
        /// <summary>
        /// One flag per item type (requirements, defects, test cases, test scenarios), each matched
        /// by name to a column list below.
        /// </summary>
        public virtual bool ExportRequirement { get; set; }
        public virtual bool ExportDefect { get; set; }
        public virtual bool ExportTestCase { get; set; }
        public virtual bool ExportTestScenario { get; set; }
        /// <summary>
        /// Entries may be ExportPropField or ExportSpecialField instances, since both derive from
        /// ExportField.
        /// </summary>
        public virtual IList<ExportField> RequirementExportFields { get; set; }
        public virtual IList<ExportField> DefectExportFields { get; set; }
        public virtual IList<ExportField> TestCaseExportFields { get; set; }
        public virtual IList<ExportField> TestScenarioExportFields { get; set; }
        /// <summary>
        /// Name and display-name pairs for the sub item columns of enclosures, test steps and test
        /// jobs.
        /// </summary>
        public virtual List<DisplayNameHolder> EnclosureProperties { get; set; }
        public virtual List<DisplayNameHolder> TestStepProperties { get; set; }
        public virtual List<DisplayNameHolder> TestJobsProperties { get; set; }
        /// <summary>
        /// Flags for the sheet header; each Show flag adds one line of export information.
        /// </summary>
        public virtual bool IncludeHeader { get; set; }
        public virtual bool IncludeFieldName { get; set; }
        public virtual bool ExportRTFData { get; set; }
        public virtual bool ShowDate { get; set; }
        public virtual bool ShowProjectName { get; set; }
        public virtual bool ShowUserName { get; set; }
        public virtual bool ShowExportSetting { get; set; }
        public virtual bool ShowNumberOfExportedItems { get; set; }
        public virtual bool ShowCultureName { get; set; }
        /// <summary>
        /// ShowFreeText decides whether FreeText is printed in the header.
        /// </summary>
        public virtual bool ShowFreeText { get; set; }
        public virtual string FreeText { get; set; }
        /// <summary>Set by the export when cell text had to be cut.</summary>
        public virtual bool DataLostDuringExport { get; set; }
    }
}
