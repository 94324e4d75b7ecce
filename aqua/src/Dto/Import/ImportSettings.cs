/*
 * Holds what one import run needs: the target project and folder, the culture, and how rows are
 * read (header line, start row, whether to skip bad rows). For each item type it holds an on/off
 * switch, the worksheet, the column-to-property mapping and the import key. Screenshots,
 * attachments and UML diagrams come from the archive, keyed by formatted id.
 * GetFieldNameForProperty picks the mapping list by ObjectType and turns a property name into the
 * column name the user sees, falling back to the property name itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Attachments;
using aqua.Dto.Export;
using aqua.Dto.Requirements;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.Import
{
    [Serializable]
    public class ImportSettings
    {
        public virtual int Id { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual int ProjectFolderId { get; set; }
        public virtual string CultureName { get; set; }
        public virtual bool UseFirstLineAsHeader { get; set; }
        public virtual int StartRowNumber { get; set; }
        public virtual bool IgnoreIncorrectRow { get; set; }
        public virtual bool ImportRequirement { get; set; }
        public virtual WorkSheet RequirementWorkSheet { get; set; }
        public virtual IList<DisplayNameHolder> ImportFieldsRequirement { get; set; }
        public virtual string RequirementImportKey { get; set; }
        public virtual bool ImportDefect { get; set; }
        public virtual WorkSheet DefectWorkSheet { get; set; }
        public virtual IList<DisplayNameHolder> ImportFieldsDefect { get; set; }
        public virtual string DefectImportKey { get; set; }
        public virtual bool ImportTestCase { get; set; }
        public virtual WorkSheet TestCaseWorkSheet { get; set; }
        public virtual IList<DisplayNameHolder> ImportFieldsTestCase { get; set; }
        public virtual string TestCaseImportKey { get; set; }
        public virtual bool ImportTestScenario { get; set; }
        public virtual WorkSheet TestScenarioWorkSheet { get; set; }
        public virtual IList<DisplayNameHolder> ImportFieldsTestScenario { get; set; }
        public virtual string TestScenarioImportKey { get; set; }
        /// <summary>Formatted id -> screenshots of the item (from the archive).</summary>
        public virtual Dictionary<string, IList<ScreenShotInfo>> ScreenShotInfos { get; set; } = new Dictionary<string, IList<ScreenShotInfo>>();
        /// <summary>Formatted id -> attachments of the item (from the archive).</summary>
        public virtual Dictionary<string, IList<HostedFileInfo>> Attachments { get; set; } = new Dictionary<string, IList<HostedFileInfo>>();
        /// <summary>
        /// Unlike the two dictionaries above, this one has no initializer, so it stays null until
        /// assigned.
        /// </summary>
        public virtual Dictionary<string, string> UmlDiagrams { get; set; }

        /// <summary>The column (display) name mapped to the property for the item type; the property name if it is not mapped.</summary>
        public virtual string GetFieldNameForProperty(ObjectType _objectType, string _propertyName)
        {
            IList<DisplayNameHolder> fields;
            // Only the four importable types have a mapping list. Any other ObjectType gets null
            // here and so falls through to the property name.
            switch (_objectType)
            {
                case ObjectType.Requirement: fields = ImportFieldsRequirement; break;
                case ObjectType.Defect: fields = ImportFieldsDefect; break;
                case ObjectType.TestCase: fields = ImportFieldsTestCase; break;
                case ObjectType.TestScenario: fields = ImportFieldsTestScenario; break;
                default: fields = null; break;
            }
            // If a property appears twice, the first match wins. A null list or no match yields
            // null.
            var holder = fields?.FirstOrDefault(f => f.Name == _propertyName);
            // Example: with Name "Title" mapped to DisplayName "Summary", asking for "Title"
            // returns "Summary", while an unmapped "Priority" returns "Priority". A holder whose
            // DisplayName is null also falls back to the property name.
            return holder?.DisplayName ?? _propertyName;
        }
    }
}
