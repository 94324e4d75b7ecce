using System;
using System.Collections.Generic;
using aqua.Dto.Export;
using aqua.Dto.TestData;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// A defect in a report, with its enclosures and (when requested) the executions related to it.
    /// </summary>
    [Serializable]
    public class DefectReportItem : BaseObjectReportItem
    {
        public DefectReportItem()
        {
        }

        /// <summary>
        /// The enclosures are read from the defect's description, so they are only there when descriptions
        /// were loaded.
        /// </summary>
        public DefectReportItem(ReportDefectWithRelatedTestJobExecutions _defect, ReportOptions _options)
        {
            Defect = _defect.Defect;
            RelatedTestJobExecutions = _defect.RelatedTestJobExecutions;
            Enclosures = new List<EnclosureReportItem>();
            if (!string.IsNullOrEmpty(Defect.Description))
            {
                int index = 0;
                foreach (dsDefectEnclosures.EnclosuresRow row in Defect.GetEnclosures().Enclosures)
                {
                    Enclosures.Add(new EnclosureReportItem(row, index++));
                }
            }
        }

        /// <summary>
        /// One item per defect, in the order given.
        /// </summary>
        public static List<DefectReportItem> CreateList(IEnumerable<ReportDefectWithRelatedTestJobExecutions> _defects, ReportOptions _options)
        {
            var result = new List<DefectReportItem>();
            foreach (var defect in _defects)
            {
                result.Add(new DefectReportItem(defect, _options));
            }
            return result;
        }

        public virtual Defect Defect { get; set; }

        public virtual List<EnclosureReportItem> Enclosures { get; set; }

        /// <summary>
        /// Executions related to the defect; null when they were not requested.
        /// </summary>
        public virtual IList<TestJobExecution> RelatedTestJobExecutions { get; set; }

        public override aquaBaseObject GetBaseObject()
        {
            return Defect;
        }

        public override void SetResolver(IReportItemResolver _resolver)
        {
            base.SetResolver(_resolver);
            Enclosures?.ForEach(e => e.SetResolver(_resolver));
        }

        public override IEnumerable<object> GetSubItems(ImportExportSpecialFieldType _type)
        {
            if (_type == ImportExportSpecialFieldType.Enclosure && Enclosures != null)
                return Enclosures;
            return base.GetSubItems(_type);
        }
    }
}
