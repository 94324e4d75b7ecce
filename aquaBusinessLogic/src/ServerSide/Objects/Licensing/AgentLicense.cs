/*
 * License that grants agents per job type and an assignment timeout; Apply merges both into a
 * customer's aggregate CustomerLicensesInfo.
 */
namespace aqua.BusinessLogic.ServerSide.Objects.Licensing
{
  using aqua.Dto;
  using log4net;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.Serialization;

  [Serializable]
  [DataContract]
  public class AgentLicense : License
  {
    private static readonly ILog _Log = log4net.LogManager.GetLogger(typeof(AgentLicense));

    private IDictionary<AquaAgentJobTypes, int> _NumberOfAgentsPerJobType = new Dictionary<AquaAgentJobTypes, int>();
    /// <summary>
    /// In minutes; Apply converts it with TimeSpan.FromMinutes.
    /// </summary>
    private int _AssignmentTimeout = 60; // default value is 60 minutes

    [DataMember]
    public IDictionary<AquaAgentJobTypes, int> NumberOfAgentsPerJobType { get => _NumberOfAgentsPerJobType; set => _NumberOfAgentsPerJobType = value; }
    [DataMember]
    public int AssignmentTimeout { get => _AssignmentTimeout; set => _AssignmentTimeout = value; }

    public override void Apply(CustomerLicensesInfo _customerLicensesInfo)
    {
      // Only job types with a positive count appear in the log line.
      _Log.DebugFormat("Going to apply agent license: {0}", string.Join(", ", NumberOfAgentsPerJobType.Where(kp => kp.Value > 0)
        .Select(kp => string.Format("{0}={1}", kp.Key, kp.Value)).ToList()));

      IDictionary<AquaAgentJobTypes, int> existingLicense = _customerLicensesInfo.NumberOfAgentsPerJobType;
      // Counts from several agent licenses add up: an existing 2 plus this license's 3 gives 5.
      foreach (var kp in NumberOfAgentsPerJobType)
      {
        if (existingLicense.ContainsKey(kp.Key))
        {
          existingLicense[kp.Key] = existingLicense[kp.Key] + kp.Value;
        }
        else
        {
          existingLicense[kp.Key] = kp.Value;
        }
      }
      TimeSpan assignmentTimeout = TimeSpan.FromMinutes(_AssignmentTimeout);
      // A zero TimeSpan counts as unset and takes this license's timeout; otherwise the smaller
      // one wins, so existing 90 minutes against this license's 60 gives 60.
      if (_customerLicensesInfo.AgentLicenseAssignmentTimeout == default(TimeSpan))
      {
        _customerLicensesInfo.AgentLicenseAssignmentTimeout = assignmentTimeout;
      }
      else if (_customerLicensesInfo.AgentLicenseAssignmentTimeout > assignmentTimeout)
      {
        _customerLicensesInfo.AgentLicenseAssignmentTimeout = assignmentTimeout;
      }
    }

    /// <summary>
    /// Any agent license can replace any other agent license, whatever their counts.
    /// </summary>
    public override bool CanReplace(License otherLicense)
    {
      return otherLicense is AgentLicense;
    }
  }
}
