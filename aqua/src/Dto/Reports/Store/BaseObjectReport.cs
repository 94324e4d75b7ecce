/*
 * Holds one item type's part of a report and links it to the related items of the other types. For
 * each related type, either a nested report with an item-id-to-items mapping is set, which also
 * derives the counts, or only the counts are set. The resolver setter pushes the display-text
 * resolver down to the items and the nested reports. GenerateCrossTable reads whichever of mapping
 * or counts is present, so it has to run after the related data is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Attachments;
using aqua.Dto.SimpleHistory;

namespace aqua.Dto.Reports.Store
{
    /// <summary>
    /// The part of a report for one item type: the items, their pictures and history, and per related item type
    /// either a nested report of the related items with the mapping item id -> related items, or the number of
    /// related items per item id.
    /// </summary>
    [Serializable]
    public abstract class BaseObjectReport
    {
        /// <summary>
        /// Marked NonSerialized, so a report that crosses serialization arrives without a resolver;
        /// setting Resolver again is what restores it on the items and nested reports.
        /// </summary>
        [NonSerialized]
        private IReportItemResolver _Resolver;

        /// <summary>
        /// The items of the report.
        /// </summary>
        public abstract IEnumerable<BaseObjectReportItem> GetItems();

        /// <summary>
        /// The options the report was made with.
        /// </summary>
        public virtual BaseObjectReportOptions Options { get; protected set; }

        /// <summary>
        /// Public route to Options, whose setter is protected.
        /// </summary>
        public virtual void SetOptions(BaseObjectReportOptions _options)
        {
            Options = _options;
        }

        /// <summary>
        /// Resolver of the display texts; setting it hands it on to the items and to the nested reports.
        /// </summary>
        public virtual IReportItemResolver Resolver
        {
            get { return _Resolver; }
            // Stores the resolver first, then pushes it to each item GetItems yields and then to
            // the nested related reports, which repeat the same push for their own items.
            set
            {
                _Resolver = value;
                foreach (BaseObjectReportItem item in GetItems())
                {
                    item.SetResolver(value);
                }
                // The four nested reports in the order requirement, defect, test case, scenario;
                // null entries are skipped, and so is this report itself, which would otherwise
                // call its own setter again without end.
                foreach (BaseObjectReport related in new BaseObjectReport[] { RelatedRequirementsReport, RelatedDefectsReport, RelatedTestCasesReport, RelatedTestScenariosReport })
                {
                    if (related != null && related != this)
                        related.Resolver = value;
                }
            }
        }

        /// <summary>
        /// Pictures (screenshots) of the items, when requested; empty otherwise.
        /// </summary>
        public virtual IList<ScreenShotInfo> Pictures { get; set; } = new List<ScreenShotInfo>();

        /// <summary>
        /// History of the items, when requested.
        /// </summary>
        public virtual IList<ItemSimpleHistory> HistoryData { get; protected set; }

        /// <summary>
        /// Public route to HistoryData, whose setter is protected; the value is kept as given, null
        /// included.
        /// </summary>
        public virtual void SetHistoryData(IList<ItemSimpleHistory> _historyData)
        {
            HistoryData = _historyData;
        }

        #region Related items

        /// <summary>
        /// Each related type has three views: the nested report, the mapping from item id to
        /// related items of that report, and the number of related items per item id.
        /// </summary>
        public virtual RequirementReport RelatedRequirementsReport { get; protected set; }
        public virtual IDictionary<int, IList<RequirementReportItem>> RelatedRequirementsMapping { get; protected set; }
        public virtual IDictionary<int, int> RelatedRequirementsCounts { get; protected set; }

        public virtual DefectReport RelatedDefectsReport { get; protected set; }
        public virtual IDictionary<int, IList<DefectReportItem>> RelatedDefectsMapping { get; protected set; }
        public virtual IDictionary<int, int> RelatedDefectsCounts { get; protected set; }

        public virtual TestCaseReport RelatedTestCasesReport { get; protected set; }
        public virtual IDictionary<int, IList<TestCaseReportItem>> RelatedTestCasesMapping { get; protected set; }
        public virtual IDictionary<int, int> RelatedTestCasesCounts { get; protected set; }

        public virtual TestScenarioReport RelatedTestScenariosReport { get; protected set; }
        public virtual IDictionary<int, IList<TestScenarioReportItem>> RelatedTestScenariosMapping { get; protected set; }
        public virtual IDictionary<int, int> RelatedTestScenariosCounts { get; protected set; }

        /// <summary>
        /// Sets the nested report and mapping together and rebuilds the counts from the mapping,
        /// replacing any counts set before; a null mapping leaves an empty counts dictionary.
        /// </summary>
        public virtual void SetRelatedRequirementsReport(RequirementReport _report, IDictionary<int, IList<RequirementReportItem>> _mapping)
        {
            RelatedRequirementsReport = _report;
            RelatedRequirementsMapping = _mapping;
            RelatedRequirementsCounts = CountMapping(_mapping);
        }

        /// <summary>
        /// Counts-only path: report and mapping are left untouched, so if a mapping was set
        /// earlier, the cross table still lists its items and ignores these counts.
        /// </summary>
        public virtual void SetRelatedRequirementsCounts(IDictionary<int, int> _counts)
        {
            RelatedRequirementsCounts = _counts;
        }

        public virtual void SetRelatedDefectsReport(DefectReport _report, IDictionary<int, IList<DefectReportItem>> _mapping)
        {
            RelatedDefectsReport = _report;
            RelatedDefectsMapping = _mapping;
            RelatedDefectsCounts = CountMapping(_mapping);
        }

        public virtual void SetRelatedDefectsCounts(IDictionary<int, int> _counts)
        {
            RelatedDefectsCounts = _counts;
        }

        public virtual void SetRelatedTestCasesReport(TestCaseReport _report, IDictionary<int, IList<TestCaseReportItem>> _mapping)
        {
            RelatedTestCasesReport = _report;
            RelatedTestCasesMapping = _mapping;
            RelatedTestCasesCounts = CountMapping(_mapping);
        }

        public virtual void SetRelatedTestCasesCounts(IDictionary<int, int> _counts)
        {
            RelatedTestCasesCounts = _counts;
        }

        public virtual void SetRelatedTestScenariosReport(TestScenarioReport _report, IDictionary<int, IList<TestScenarioReportItem>> _mapping)
        {
            RelatedTestScenariosReport = _report;
            RelatedTestScenariosMapping = _mapping;
            RelatedTestScenariosCounts = CountMapping(_mapping);
        }

        public virtual void SetRelatedTestScenariosCounts(IDictionary<int, int> _counts)
        {
            RelatedTestScenariosCounts = _counts;
        }

        /// <summary>
        /// Number of related items of the type for the item; 0 when there are none.
        /// </summary>
        public virtual int GetRelatedCount(int _itemId, ObjectType _relatedType)
        {
            // Example: counts {4: 2} give 2 for item 4 and 0 for item 5; a type without counts
            // set, or outside the four handled types, also gives 0.
            IDictionary<int, int> counts = GetCounts(_relatedType);
            int count;
            return counts != null && counts.TryGetValue(_itemId, out count) ? count : 0;
        }

        private IDictionary<int, int> GetCounts(ObjectType _relatedType)
        {
            switch (_relatedType)
            {
                case ObjectType.Requirement: return RelatedRequirementsCounts;
                case ObjectType.Defect: return RelatedDefectsCounts;
                case ObjectType.TestCase: return RelatedTestCasesCounts;
                case ObjectType.TestScenario: return RelatedTestScenariosCounts;
                // Any other object type has no related data here, so the caller reads 0.
                default: return null;
            }
        }

        /// <summary>
        /// Example: {5: [a, b], 7: [], 9: null} becomes {5: 2}; items with no related items get no
        /// key, which GetRelatedCount reads as 0. A null mapping gives an empty dictionary, never
        /// null.
        /// </summary>
        private static IDictionary<int, int> CountMapping<T>(IDictionary<int, IList<T>> _mapping)
        {
            var result = new Dictionary<int, int>();
            if (_mapping != null)
            {
                foreach (var entry in _mapping)
                {
                    if (entry.Value != null && entry.Value.Count > 0)
                        result[entry.Key] = entry.Value.Count;
                }
            }
            return result;
        }

        #endregion

        #region Cross table

        /// <summary>
        /// The cross table of the items and their related items; filled by <see cref="GenerateCrossTable"/>.
        /// </summary>
        public virtual List<ReportCrossTableEntry> CrossTable { get; protected set; }

        /// <summary>
        /// Builds the cross table from the related reports and counts set so far: per item and related item type
        /// one entry per related item where a nested report was made, otherwise one entry with the count.
        /// </summary>
        public virtual void GenerateCrossTable()
        {
            // Builds a fresh list and replaces CrossTable only at the end; entries follow GetItems
            // order, and within an item the types run requirement, defect, test case, scenario.
            var table = new List<ReportCrossTableEntry>();
            foreach (BaseObjectReportItem item in GetItems())
            {
                AddCrossTableEntries(table, item, ObjectType.Requirement, RelatedRequirementsMapping);
                AddCrossTableEntries(table, item, ObjectType.Defect, RelatedDefectsMapping);
                AddCrossTableEntries(table, item, ObjectType.TestCase, RelatedTestCasesMapping);
                AddCrossTableEntries(table, item, ObjectType.TestScenario, RelatedTestScenariosMapping);
            }
            CrossTable = table;
        }

        /// <summary>
        /// A non-null mapping decides alone: its related items give one entry each, and the counts
        /// are never consulted for this type, even for an item missing from the mapping.
        /// </summary>
        private void AddCrossTableEntries<T>(List<ReportCrossTableEntry> _table, BaseObjectReportItem _item, ObjectType _relatedType,
            IDictionary<int, IList<T>> _mapping) where T : BaseObjectReportItem
        {
            if (_mapping != null)
            {
                IList<T> related;
                // An item absent from the mapping, or mapped to null, gets no entries for this
                // type, and an empty list gives none either.
                if (_mapping.TryGetValue(_item.Id, out related) && related != null)
                {
                    foreach (T relatedItem in related)
                    {
                        // Count is 1 because the entry stands for exactly one related item.
                        _table.Add(new ReportCrossTableEntry
                        {
                            ItemId = _item.Id,
                            ItemFormattedId = _item.FormattedId,
                            ItemName = _item.Name,
                            RelatedObjectType = _relatedType,
                            RelatedItemId = relatedItem.Id,
                            RelatedItemFormattedId = relatedItem.FormattedId,
                            RelatedItemName = relatedItem.Name,
                            Count = 1,
                        });
                    }
                }
            }
            else
            {
                // Example: with no mapping and counts {12: 3}, item 12 gets one entry with Count 3
                // and RelatedItemId left at 0.
                int count = GetRelatedCount(_item.Id, _relatedType);
                // A zero or missing count adds nothing, so items without related items do not
                // appear for this type.
                if (count > 0)
                {
                    _table.Add(new ReportCrossTableEntry
                    {
                        ItemId = _item.Id,
                        ItemFormattedId = _item.FormattedId,
                        ItemName = _item.Name,
                        RelatedObjectType = _relatedType,
                        Count = count,
                    });
                }
            }
        }

        #endregion
    }
}
