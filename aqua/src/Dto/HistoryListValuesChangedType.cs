/*
 * Kinds of list changes recorded by HistoryListValuesChanged, numbered implicitly from 0 in
 * declaration order.
 */
using System;

namespace aqua.Dto
{
    /// <summary>
    /// What happened to the elements of a list recorded in the history.
    /// </summary>
    [Serializable]
    public enum HistoryListValuesChangedType
    {
        /// <summary>
        /// HistoryEntry stores changes through XmlSerializer, which writes enum members by name.
        /// Renaming a member makes stored entries fail to parse, so they show no changes and expose
        /// ParsingException.
        /// </summary>
        Added,
        Removed,
        TestStepsAdded,
        TestJobsAdded,
        AttachedFileAdded,
        AttachmentsRemoved,
        AttachmentsAdded,
        Deleted,
        DataFileRemoved,
        DataFileAdded,
        Rearranged,
        TestStepsRearranged,
        TestStepsRemoved,
        TestJobsRearranged,
        TestJobsRemoved,
        AttachedFileRemoved,
        ProjectPlanActivityRemoved,
        ProjectPlanActivityAdded,
        CompareFoldersAdded,
        CompareFoldersRemoved,
        FilterChanged,
        CreateTestCaseOptionValueChanged,
        CreateTestCasesFilterChanged,
        ProjectPlanActivityGateCheckRemoved,
        ProjectPlanActivityGateCheckAdded,
        SimpleListElementRemoved,
        SimpleListElementAdded,
        CCAdded,
        CCRemoved,
    }
}
