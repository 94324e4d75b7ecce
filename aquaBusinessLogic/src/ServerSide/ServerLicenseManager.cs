/*
 * Keeps a per-customer summary of licenses, built from the customer's license files, in a static
 * map shared by all instances. GetInfo adds an empty summary for unknown customers.
 * MaintainLicenses rebuilds a summary under a lock when its next status change has passed or the
 * license files changed since the last build. A rebuild keeps only active licenses and, per
 * license type, only the highest license set. It settles duplicate ids with CanReplace in creation
 * order, applies the survivors to a fresh summary and clears the agent assignment cache for that
 * customer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic.ServerSide.Licensing;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.DataAccess.Caching;
using aqua.Dto.RightsManagement;
using aqua.Services;
using log4net;

using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide;

internal class ServerLicenseManager : IServerLicenseManager
{
    private readonly ICustomerCache _customerCache;
    private readonly IDateTimeService _dateTimeService;
    private readonly IServerAgentLicenseAssignmentCache _agentLicenseAssignmentCache;
    private readonly IServerLicenseFileManager _licenseFileManager;
    private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerLicenseManager));
    /// <summary>
    /// Static, so RemoveCustomer and Reset on any instance affect what every instance reads.
    /// </summary>
    private static readonly ConcurrentDictionary<int, CustomerLicensesInfo> _LicensesInfoByCustomerId = new ConcurrentDictionary<int, CustomerLicensesInfo>();
    /// <summary>
    /// Serializes rebuilds on this instance; reads of the map take no lock.
    /// </summary>
    private readonly object _updateLock = new();
    /// <summary>
    /// Passed to each license's IsActive, GetNextStatusChangeTime and IsInGracePeriod checks.
    /// </summary>
    internal const int GRACE_PERIOD_DAYS = 3;
    /// <summary>
    /// An empty summary schedules its next status change one year after creation.
    /// </summary>
    internal const int FAR_IN_THE_FUTURE_YEARS = 1;
    internal const int FLOATING_LICENSE_THRESHOLD = 5;

    public ServerLicenseManager(ICustomerCache customerCache,
                                IDateTimeService dateTimeService, 
                                IServerAgentLicenseAssignmentCache agentLicenseAssignmentCache,
                                IServerLicenseFileManager licenseFileManager)
    {
        _customerCache = customerCache;
        _dateTimeService = dateTimeService;
        _agentLicenseAssignmentCache = agentLicenseAssignmentCache;
        _licenseFileManager = licenseFileManager;
    }

    #region static methods

    internal static CustomerLicensesInfo GetLicenseInfoForCustomerReadOnly(int _customerId)
    {
        // Resolves the registered manager from the service locator and never recalculates, so a
        // customer never built gets an empty summary.
        return ServiceProviderServiceExtensions.GetRequiredService<IServerLicenseManager>(DI.ServiceLocator.ServiceProvider).GetLicenseInfoForCustomer(_customerId, false);
    }

    CustomerLicensesInfo IServerLicenseManager.GetLicenseInfoForCustomerReadOnly(int customerId)
    {
        return GetLicenseInfoForCustomerReadOnly(customerId);
    }

    internal static CustomerLicensesInfo GetLicenseInfoForCustomer(int customerId, bool recalculateIfNecessary)
    {
        return ServiceProviderServiceExtensions.GetRequiredService<IServerLicenseManager>(DI.ServiceLocator.ServiceProvider).GetLicenseInfoForCustomer(customerId, recalculateIfNecessary);
    }

    #endregion

    /// <summary>
    /// With recalculateIfNecessary false, the cached summary is returned as is, which may be stale
    /// or empty.
    /// </summary>
    CustomerLicensesInfo IServerLicenseManager.GetLicenseInfoForCustomer(int customerId, bool recalculateIfNecessary)
    {
        var customer = _customerCache.GetCustomerById(customerId);
        if (recalculateIfNecessary)
        {
            MaintainLicenses(customer);
        }

        return GetInfo(customerId);
    }

    /// <summary>
    /// The staleness check in MaintainLicenses runs outside this lock, so concurrent callers may
    /// each rebuild in turn; each rebuild replaces the whole entry.
    /// </summary>
    private void RebuildLicensesInfo(Customer customer)
    {
        lock (_updateLock)
        {
            _Log.Info($"Rebuilding license info for customer {customer.Id}");
            
            var customerLicensesInfo = _licenseFileManager.GetLicenseFilesInfo(customer.Account);
            
            _LicensesInfoByCustomerId[customer.Id] = BuildLicensesInfo(customer, customerLicensesInfo);
            // Done after the new summary is stored, so no cached assignment for this customer
            // outlives the swap.
            _agentLicenseAssignmentCache.ResetCacheForCustomer(customer.Id);
        }
    }

    private CustomerLicensesInfo BuildLicensesInfo(Customer customer, CustomerLicenseFilesInfo licenseFilesInfo)
    {
        var licensesInfo = CreateEmptyLicensesInfo();

        _Log.Info($"Building license info for customer {customer.Id}");

        // Recorded even when there are no licenses, so no further rebuild happens until the files
        // change or the scheduled status change passes.
        licensesInfo.LastFileChange = licenseFilesInfo.LastChange;

        if (licenseFilesInfo.Licenses.Count == 0)
        {
            _Log.Info("No licenses found for this customer");
            return licensesInfo;
        }

        var now = _dateTimeService.Now;
        var allLicenses = licenseFilesInfo.Licenses.Values;
        var allRelevanceLicenses = allLicenses.Where(l => l.IsActive(now, GRACE_PERIOD_DAYS)).ToList();
        if(allRelevanceLicenses.Count < allLicenses.Count)
        {
            _Log.InfoFormat("Customer: {0}: ignoring {1} non-active licenses.", customer.Name, allLicenses.Count - allRelevanceLicenses.Count);
        }

        // Taken over all licenses, not only active ones, so an inactive license's coming change
        // can also trigger an earlier rebuild.
        var nextStatusChange = allLicenses.Min(l => l.GetNextStatusChangeTime(now, GRACE_PERIOD_DAYS));
        // Only moves the time earlier: with now + 1 year as default and licenses changing in 30
        // and 90 days, 30 days wins.
        if (licensesInfo.NextStatusChange > nextStatusChange)
        {
            licensesInfo.NextStatusChange = nextStatusChange;
        }
        _Log.InfoFormat("Customer: {0}: next license status change: {1}", customer.Name, licensesInfo.NextStatusChange);
        var licenses = new List<License>(); // filtered licenses
        // Grouping by runtime type name lets each license class choose its own license set.
        var perGroup = allRelevanceLicenses.GroupBy(l => l.GetType().Name); 
        foreach(var g in perGroup) {
            var type = g.Key;
            var groupLicenses = g.ToList();
            var maxSetNr = groupLicenses.Max(l => l.LicenseSetNumber);
            // Sets 2, 3 and 3 keep the two set-3 licenses and warn that one license was ignored.
            var unrelevantLicensesCount = groupLicenses.RemoveAll(l => l.LicenseSetNumber != maxSetNr);
            if(unrelevantLicensesCount > 0) {
                _Log.WarnFormat("Customer: {0}, License type: {1}, active LicenseSetNumber is {2} but also found licenses from other sets which were ignored ({3}).",
                    customer.Name, type, maxSetNr, unrelevantLicensesCount);
            }
            // Creation order means a later license with a known id is tested by CanReplace against
            // the earlier one kept.
            groupLicenses = groupLicenses.OrderBy(l => l.CreatedTime).ToList();
            foreach(var l in groupLicenses) {
                var useLicense = true;
                // Searches licenses kept from all groups so far, so an id shared across license
                // types also goes through CanReplace.
                var existingLicense = licenses.FirstOrDefault(el => el.Id == l.Id);
                if(existingLicense != null) {
                    if(l.CanReplace(existingLicense)) {
                        licenses.Remove(existingLicense);
                        useLicense = true;
                        _Log.InfoFormat("Customer: {0}, License Id: {1}, License UniqueId: {2}: existing license with same Id has been found (UniqueId: {3}) and replaced by newer license.", 
                            customer.Name, l.Id, l.SafeGetUniqueId(), existingLicense.SafeGetUniqueId());
                    } else {
                        useLicense = false;
                        _Log.WarnFormat("Customer: {0}, License Id: {1}, License UniqueId: {2}: existing license with same Id has been found (UniqueId: {3}) which cannot be replaced. Ignoring the new license.", 
                        customer.Name, l.Id, l.SafeGetUniqueId(), existingLicense.SafeGetUniqueId());
                    }
                }
                if(useLicense) {
                    _Log.InfoFormat("Customer: {0}: Acknowledging active license with id {1} (UniqueId: {2}).", customer.Name, l.Id, l.SafeGetUniqueId());
                    // Grace-period licenses are still kept; they only cause a warning.
                    if(l.IsInGracePeriod(now, GRACE_PERIOD_DAYS)) {
                        _Log.WarnFormat("License with id {0} (UniqueId: {1}) is expired (expiry date {2}). Grace period is active. Contact support for new license if required.", l.Id, l.SafeGetUniqueId(), l.ExpiryTime);
                    }
                    licenses.Add(l);
                }
            }
        }
        foreach(var eachLicense in licenses)
        {
            eachLicense.Apply(licensesInfo);
        }
        
        return licensesInfo;
    }

    public void MaintainLicenses(Customer customer)
    {
        var customerLicensesInfo = GetInfo(customer.Id);
        var customerFileInfo = _licenseFileManager.GetLicenseFilesInfo(customer.Account);
        
        // Example: a cached change time of yesterday, or files changed after LastFileChange,
        // forces a rebuild; otherwise the cache stays.
        if (customerLicensesInfo.NextStatusChange < _dateTimeService.Now || customerFileInfo.LastChange > customerLicensesInfo.LastFileChange)
        {
            RebuildLicensesInfo(customer);
        }
    }
    
    private CustomerLicensesInfo GetInfo(int customerId)
    {
        // The empty summary added here is cached, and its LastFileChange of DateTime.MinValue
        // makes the next MaintainLicenses rebuild whenever the files report any later change time.
        return _LicensesInfoByCustomerId.GetOrAdd(customerId, _ => CreateEmptyLicensesInfo());
    }

    public void Initialize(Customer customer)
    {
        // Initialization is just one staleness check and a rebuild if it is due.
        MaintainLicenses(customer);
    }

    public void RemoveCustomer(int customerId)
    {
        _LicensesInfoByCustomerId.TryRemove(customerId, out _);
    }

    public void Reset()
    {
        _LicensesInfoByCustomerId.Clear();
    }
    
    private CustomerLicensesInfo CreateEmptyLicensesInfo()
    {
        // Each call creates a new object based on the current time.
        return new CustomerLicensesInfo
        {
            NextStatusChange = _dateTimeService.Now.AddYears(FAR_IN_THE_FUTURE_YEARS),
            LastFileChange = DateTime.MinValue
        };
    }
}
