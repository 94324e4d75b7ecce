/*
 * Holds a customer's aggregate license state, which each License.Apply call adds to: agent counts
 * per job type, the agent assignment timeout, and per-profile user counts with the licenses that
 * contributed them.
 */
namespace aqua.BusinessLogic.ServerSide.Objects.Licensing
{
  using aqua.Dto;
  using aqua.Dto.RightsManagement;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  internal class CustomerLicenseFilesInfo
  {
    public DateTime LastChange { get; set; }
    public IDictionary<string, License> Licenses { get; set; } = new Dictionary<string, License>();
  }

  public class CustomerLicensesInfo
  {
    /// <summary>
    /// Defaults to construction time.
    /// </summary>
    public DateTime NextStatusChange { get; set; } = DateTime.Now;

    public DateTime LastFileChange { get; set; } = DateTime.MinValue;

    public IDictionary<AquaAgentJobTypes, int> NumberOfAgentsPerJobType { get; set; } = new Dictionary<AquaAgentJobTypes, int>();
    public IDictionary<string, LicenseProfileInstance> AquaLicenseProfileInstances { get; set; } = new Dictionary<string, LicenseProfileInstance>();
    public IList<AquaLicenseInfo> AquaLicenseInfos { get; set; } = new List<AquaLicenseInfo>();

    public CustomerLicensesInfo()
    {
      // Seeds every job type except Unknown with zero, so AgentLicense.Apply finds an entry to add
      // to.
      foreach (AquaAgentJobTypes jobType in Enum.GetValues(typeof(AquaAgentJobTypes)).Cast<AquaAgentJobTypes>().Where(j => j != AquaAgentJobTypes.Unknown))
      {
        NumberOfAgentsPerJobType.Add(jobType, 0);
      }
    }
    /// <summary>
    /// Zero means no agent license has set it yet; AgentLicense.Apply then takes the license's
    /// value.
    /// </summary>
    public TimeSpan AgentLicenseAssignmentTimeout { get; set; }
  }
}
