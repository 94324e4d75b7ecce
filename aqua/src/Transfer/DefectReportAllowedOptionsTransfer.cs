using aqua.Dto.Reports;

namespace aqua.Transfer
{
    /// <summary>
    /// Report build transfer for a defect; defects have only the shared options.
    /// </summary>
    public class DefectReportAllowedOptionsTransfer : BaseObjectReportAllowedOptionsTransfer
    {
        public DefectReportAllowedOptions ToDefectAllowedOptions()
        {
            var target = new DefectReportAllowedOptions();
            Populate(target);

            return target;
        }
    }
}
