/*
 * Numbers each right that roles and license profiles can grant, grouped by area, with unused
 * numbers left between the blocks so a block can take new members without renumbering others.
 */
using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// One right a role or a license profile grants. Roles and licenses store the numbers, so
    /// values are never reused.
    /// </summary>
    [Serializable]
    public enum Permission
    {
        #region Login per client
        /// <summary>
        /// These values equal the matching AquaClientType numbers, from Desktop 1 to
        /// SyncConfiguration 4.
        /// </summary>
        LoginDesktop = 1,
        LoginWeb = 2,
        LoginAgent = 3,
        LoginSync = 4,
        #endregion

        #region Customer
        /// <summary>
        /// Rights over the whole customer rather than a single project, numbered 10 to 17.
        /// </summary>
        ConfigureCustomerRoles = 10,
        ConfigureAnyProject = 11,
        ConfigureRoles = 12,
        ViewAllCustomerUsers = 13,
        EditAnyUser = 14,
        ConfigureAnyUsers = 15,
        CreateProject = 16,
        DAViewAnyProject = 17,
        #endregion

        #region Project
        /// <summary>
        /// Rights within a single project, numbered 30 to 53.
        /// </summary>
        ProjectAccess = 30,
        ConfigureProject = 31,
        ConfigureUsers = 32,
        ConfigureSubtemplate = 33,
        TreeManagement = 34,
        ImportItems = 35,
        ExportItems = 36,
        UseReporting = 37,
        ManageReportTemplates = 38,
        ViewAgentServer = 39,
        EditAgentServer = 40,
        AGViewAll = 41,
        AGSprintCreateEditAll = 42,
        AGSprintDeleteAll = 43,
        AGSprintPlanningAll = 44,
        PPViewContent = 45,
        PPCreateEditDelete = 46,
        ArchiveItems = 47,
        History = 48,
        BatchEdit = 49,
        DAChartPublish = 50,
        DAChartEditPublic = 51,
        PublishUserView = 52,
        EditPublicUserView = 53,
        #endregion

        #region Executions
        /// <summary>
        /// Execution rights keep manual and automated runs of test cases and scenarios apart.
        /// </summary>
        ExecuteTestCaseManual = 60,
        ExecuteTestScenarioManual = 61,
        ExecuteTestCaseAutomated = 62,
        ExecuteTestScenarioAutomated = 63,
        FinalizeTestExecution = 64,
        SetRelevanceTestExecution = 65,
        #endregion

        #region Requirements
        /// <summary>
        /// Requirements, test cases, test scenarios, defects and scripts share one layout from a
        /// base number: offsets 0 to 9 are view, create, edit own, edit all, edit status, delete
        /// own, delete all, move, create dependency and delete dependency; only the members after
        /// offset 9 differ per block.
        /// </summary>
        RequirementView = 100,
        RequirementCreate = 101,
        RequirementEditOwn = 102,
        RequirementEditAll = 103,
        RequirementEditStatus = 104,
        RequirementDeleteOwn = 105,
        RequirementDeleteAll = 106,
        RequirementMove = 107,
        RequirementCreateDependency = 108,
        RequirementDeleteDependency = 109,
        RequirementViewDiscussions = 110,
        #endregion

        #region Test cases
        /// <summary>
        /// Offset 3 is edit-all here too: 120 + 3 = 123, as RequirementEditAll is 100 + 3.
        /// </summary>
        TestCaseView = 120,
        TestCaseCreate = 121,
        TestCaseEditOwn = 122,
        TestCaseEditAll = 123,
        TestCaseEditStatus = 124,
        TestCaseDeleteOwn = 125,
        TestCaseDeleteAll = 126,
        TestCaseMove = 127,
        TestCaseCreateDependency = 128,
        TestCaseDeleteDependency = 129,
        TestCaseViewDiscussions = 130,
        TestCaseEditVariables = 131,
        #endregion

        #region Test scenarios
        TestScenarioView = 140,
        TestScenarioCreate = 141,
        TestScenarioEditOwn = 142,
        TestScenarioEditAll = 143,
        TestScenarioEditStatus = 144,
        TestScenarioDeleteOwn = 145,
        TestScenarioDeleteAll = 146,
        TestScenarioMove = 147,
        TestScenarioCreateDependency = 148,
        TestScenarioDeleteDependency = 149,
        TestScenarioViewDiscussions = 150,
        #endregion

        #region Defects
        DefectView = 160,
        DefectCreate = 161,
        DefectEditOwn = 162,
        DefectEditAll = 163,
        DefectEditStatus = 164,
        DefectDeleteOwn = 165,
        DefectDeleteAll = 166,
        DefectMove = 167,
        DefectCreateDependency = 168,
        DefectDeleteDependency = 169,
        /// <summary>
        /// Defects have enclosure rights at offsets 10 and 11 instead of a discussion right.
        /// </summary>
        DefectEditEnclosures = 170,
        DefectDeleteEnclosures = 171,
        #endregion

        #region Scripts
        /// <summary>
        /// Scripts stop at offset 9, with no right after delete dependency.
        /// </summary>
        ScriptView = 180,
        ScriptCreate = 181,
        ScriptEditOwn = 182,
        ScriptEditAll = 183,
        ScriptEditStatus = 184,
        ScriptDeleteOwn = 185,
        ScriptDeleteAll = 186,
        ScriptMove = 187,
        ScriptCreateDependency = 188,
        ScriptDeleteDependency = 189,
        #endregion

        #region Data files
        /// <summary>
        /// The only data file right, starting a further block after scripts at 200.
        /// </summary>
        DataFileViewDiscussions = 200,
        #endregion
    }
}
