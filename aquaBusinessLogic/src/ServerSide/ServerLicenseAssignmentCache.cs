using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.DataAccess;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;

namespace aqua.BusinessLogic.ServerSide {
  /// <summary>
  /// Generic caching mechansm to reserve timeschedulingserver/processengine-agents against
  /// one database/customer. It is used to ensure, that only
  ///   the licensee set of agents can be used for a customer starting at ProcessEngine/TimeSchedulingServer
  /// </summary>
  public class ServerLicenseAssignmentCache {

    /// <summary>
    /// log
    /// </summary>
    private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(ServerLicenseAssignmentCache));

    #region Singleton Pattern

    /// <summary>
    /// Single instance
    /// </summary>
    private static ServerLicenseAssignmentCache _Instance = new ServerLicenseAssignmentCache();

    /// <summary>
    /// private constructor to prevent instance creation outside this class
    /// </summary>
    private ServerLicenseAssignmentCache() {
    }

    /// <summary>
    /// Instance
    /// </summary>
    public static ServerLicenseAssignmentCache Instance {
      get {
        return _Instance;
      }
    }

    #endregion


    /// <summary>
    /// Cache of assigned licenses (Agent (string) -> ServerLicenseAssignment)
    /// </summary>
    private IDictionary<string, LicenseAssignment> _Cache = new Dictionary<string, LicenseAssignment>();

    /// <summary>
    /// Cache to store customer ids of agents (assuming agent codes to be global unique independant of the job type).
    /// Hence this could be used for servers serving several jobtypes.
    /// </summary>
    private IDictionary<string, int> _CustomerIdCache = new Dictionary<string, int>();


    /// <summary>
    /// Gets the customer id for an agent
    /// </summary>
    /// <param name="_agentCode">string</param>
    /// <returns>null if not in cache, else int</returns>
    public int? GetCustomerIdByAgentCode(string _agentCode) {
      // Returns null rather than throwing for agents that have never called
      // EnsureAgentHasLicenseAssigned, so callers must handle a missing customer id.
      if (_CustomerIdCache.ContainsKey(_agentCode)) {
        return _CustomerIdCache[_agentCode];
      } else {
        return null;
      }
    }

    /// <summary>
    /// This method ensures, that a license for an agent of a certain customer is assigned or asssigns one.
    /// It returns, if an license for this agent could be assigned.
    /// If there are no free licenses for this customer, it tries, to reassign an license, that has not been used for some time.
    /// </summary>
    /// <param name="_customerId">int</param>
    /// <param name="_agentCode">string</param>
    /// <param name="_jobType">AquaAgentJobTypes</param>
    /// <returns>bool</returns>
    public bool EnsureAgentHasLicenseAssigned(int _customerId, string _agentCode, AquaAgentJobTypes _jobType) {
      // Always add agent with customer id to cache, since server respectively AgentBootstrapper is restarted at customer switch
      // this is thread safe
      if (!_CustomerIdCache.ContainsKey(_agentCode)) {
        // The unlocked check only skips taking the lock; the insert itself happens only under the
        // lock after the second check.
        lock (_CustomerIdCache) {
          // check once more, since another thread could have acquired a write lock and added this entry
          if (!_CustomerIdCache.ContainsKey(_agentCode)) {
            _Log.InfoFormat("Adding {0} agent {1} to customer id cache. customerId={2}.", _jobType.ToString(), _agentCode, _customerId);
            // The first customer id recorded for an agent code is kept; later calls with a
            // different customer id for the same code do not overwrite it.
            _CustomerIdCache[_agentCode] = _customerId;
          }
        }
      }


      bool returnValue = true;
      // Licence info is fetched on every call, including refreshes of agents already holding a
      // licence, so the per-job-type counts and timeout always come from the current licence data.
      CustomerLicensesInfo licenseInfo = ServerLicenseManager.GetLicenseInfoForCustomer(_customerId);

      //
      // Next: check, if the agent is already in the cache
      //
      LicenseAssignment assignment;
      // A hit here refreshes LastSeen without checking the job type, so an agent code already
      // holding a licence for one job type is also accepted for any other job type.
      if (_Cache.TryGetValue(_agentCode, out assignment)) {
        // if already in cache, simple refresh it
        assignment.LastSeen = DateTime.Now;
        returnValue = true;
      }

      // Only continue after this, if the agent has not been found in the cache
      // otherwise, return the default value
      else {
        //
        // Next check, if we have licenses for this jobType (e.g. TSS)
        //
        if (licenseInfo.NumberOfAgentsPerJobType[_jobType] == 0) {
          returnValue = false;
        } else {

          lock (_Cache) {
            // Next: If less agents than licensed agents are online, simply add this agent
            int numberOfAgentsOfJobType = _Cache.Count(kp => kp.Value.JobType == _jobType);
            // Example: with 3 licences and 2 assigned agents of this job type, the new agent gets
            // the third slot without evicting anyone.
            if (numberOfAgentsOfJobType < licenseInfo.NumberOfAgentsPerJobType[_jobType]) {
              _Log.InfoFormat("Assigning free license to {0} agent {1} (customer={2}).", _jobType.ToString(), _agentCode, _customerId);
              _Cache[_agentCode] = new LicenseAssignment(_agentCode, _jobType, DateTime.Now);
              DumpCaches();
              returnValue = true;
            }

            // Only continue after this, if the there are no free licenses
            // otherwise, return the default value
            else {
              // get the agent, that hasn't been that long and reassign this license, if the activity is longer ago than
              // the license timeout
              LicenseAssignment oldestAssignment =
                _Cache.Values
                .Where(la => la.JobType == _jobType)
                .OrderBy(la => la.LastSeen)
                .First();

              // reassign only, if the activity is longer ago than the license timeout
              if ((DateTime.Now - oldestAssignment.LastSeen) > licenseInfo.AgentLicenseAssignmentTimeout) {
                _Log.InfoFormat("Reassigning {0} agent license from {1} (last seen {2}) to {3} (customer={4}).", new object[]{
                  _jobType.ToString(), oldestAssignment.AgentCode, oldestAssignment.LastSeen, _agentCode, _customerId});
                // The old assignment is removed before the new one is added, so the count of this
                // job type stays at the licensed number.
                _Cache.Remove(oldestAssignment.AgentCode);
                _Cache[_agentCode] = new LicenseAssignment(_agentCode, _jobType, DateTime.Now);
                DumpCaches();
                returnValue = true;
              } else {
                _Log.InfoFormat("No free license for {0} agent {1} (customer={2}).", _jobType.ToString(), _agentCode, _customerId);
                returnValue = false;
              }
            }
          }
        }
      }
      return returnValue;
    }

    public static void ResetCache() {
      // Replaces the shared instance with empty caches; callers that already hold the previous
      // Instance reference keep using the old caches.
      _Instance = new ServerLicenseAssignmentCache();
    }

    /// <summary>
    /// FOR DEBUGGING PURPOSES ONLY!
    /// </summary>
    private void DumpCaches() {
      lock (_Cache) {

        // Every agent in _Cache was first added to _CustomerIdCache in
        // EnsureAgentHasLicenseAssigned, so the indexer lookup finds a customer id for each key.
        _Log.Info("Dump of license cache:" +
          _Cache.Aggregate(
              "",
              (s, kp) => s + Environment.NewLine + kp.Key + " (" + kp.Value.JobType + ", customerId=" + _CustomerIdCache[kp.Key] + "): " + kp.Value.LastSeen.ToString()
          )
        );
      }
    }
  }

  /// <summary>
  /// Class to hold information of a license assignment for an agent identified by its AgentCode
  /// </summary>
  class LicenseAssignment {

    /// <summary>
    /// internal variable for LastSeen
    /// </summary>
    private DateTime _LastSeen;

    /// <summary>
    /// internal variable for JobType
    /// </summary>
    private AquaAgentJobTypes _JobType;

    /// <summary>
    /// internal variable for AgentCode
    /// </summary>
    private string _AgentCode;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="_agentCode"></param>
    /// <param name="_jobType"></param>
    /// <param name="_lastSeen"></param>
    public LicenseAssignment(string _agentCode, AquaAgentJobTypes _jobType, DateTime _lastSeen) {
      _AgentCode = _agentCode;
      _JobType = _jobType;
      _LastSeen = _lastSeen;
    }

    /// <summary>
    /// property AgentCode
    /// </summary>
    public string AgentCode {
      get {
        return _AgentCode;
      }
    }

    /// <summary>
    /// property JobType
    /// </summary>
    public AquaAgentJobTypes JobType {
      get {
        return _JobType;
      }
    }

    /// <summary>
    /// property LastSeen
    /// </summary>
    public DateTime LastSeen {
      get {
        return _LastSeen;
      }
      set {
        _LastSeen = value;
      }
    }
  }
}
