using aqua.Dto.Reports;

namespace aqua.Transfer
{
    /// <summary>
    /// Report Build transfer for a requirement. Requirements may have required defects, so enable data transfer for these items too
    /// </summary>
    public class RequirementReportAllowedOptionsTransfer : BaseObjectReportAllowedOptionsTransfer
    {
        public RequirementReportAllowedOptions ToRequirementAllowedOptions()
        {
            // There are no requirement-specific fields, so only the shared options from Populate
            // are carried across.
            var target = new RequirementReportAllowedOptions();
            Populate(target);

            return target;
        }
    }
}
