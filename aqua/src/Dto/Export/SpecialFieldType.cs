/*
 * Special export column kinds, valued by position from Attachment = 0 to TestSteps = 12; inserting
 * a member renumbers every member after it.
 */
using System;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.Export
{
    [Serializable]
    public enum SpecialFieldType
    {
        Attachment,
        Attachments,
        Dependencies,
        DependentRequirements,
        Enclosure,
        Enclosures,
        FolderName,
        RequirementTreeView,
        TestJob,
        TestJobs,
        TestStep,
        TestStepItem,
        TestSteps,
    }
}
