/*
 * License for a named permission profile with named and floating user counts. Apply records the
 * license and adds its users to the customer's instance for that profile code, but only if the
 * profiles match. AutoUpgrade migrates permissions stored under an older permission scheme version
 * to the current one.
 */
namespace aqua.BusinessLogic.ServerSide.Objects.Licensing
{
  using aqua.Dto.RightsManagement;
  using log4net;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.Serialization;

  [Serializable]
  [DataContract]
  public class AquaLicense : License
  {
    private static readonly ILog _Log = log4net.LogManager.GetLogger(typeof(AquaLicense));

    private string _ProfileCode;
    private string _ProfileName;
    private IList<Permission> _Permissions;
    private int _NamedUsers;
    private int _FloatingUsers;
    /// <summary>
    /// New licenses start at the current scheme version, so AutoUpgrade leaves them unchanged.
    /// </summary>
    private string _PermissionSchemeVersion = ReferencePermissionSet.CURRENT_PERMISSION_SCHEME_VERSION;
    private bool _Package;
    /// <summary>
    /// Neither serialized nor a DataMember, so the flag only reflects the last AutoUpgrade call on
    /// this instance.
    /// </summary>
    [NonSerialized]
    private bool _AutoUpgraded;

    [DataMember]
    public virtual string ProfileCode { get => _ProfileCode; set => _ProfileCode = value; }
    [DataMember]
    public virtual string ProfileName { get => _ProfileName; set => _ProfileName = value; }
    [DataMember]
    public virtual IList<Permission> Permissions { get => _Permissions; set => _Permissions = value; }
    [DataMember]
    public int NamedUsers { get => _NamedUsers; set => _NamedUsers = value; }
    [DataMember]
    public int FloatingUsers { get => _FloatingUsers; set => _FloatingUsers = value; }
    [DataMember]
    public string PermissionSchemeVersion { get => _PermissionSchemeVersion; set => _PermissionSchemeVersion = value; }
    [DataMember]
    public bool Package { get => _Package; set => _Package = value; }
    public bool AutoUpgraded { get => _AutoUpgraded; set => _AutoUpgraded = value; }

    /// <summary>
    /// Builds a new profile on every call from the current fields.
    /// </summary>
    public virtual LicenseProfile GetProfile()
    {
      return new LicenseProfile(ProfileCode, ProfileName, Package, new Permissions(Permissions));
    }

    public override bool CanReplace(License otherLicense)
    {
      // Only another AquaLicense whose profile matches this one can be replaced.
      return otherLicense is AquaLicense
        && this.GetProfile().Matches((otherLicense as AquaLicense).GetProfile());
    }

    public override void Apply(CustomerLicensesInfo _customerLicensesInfo)
    {
      LicenseProfile profile = GetProfile();
      string permissions = string.Join(",",
        Permissions.Select(perm => perm.ToString()));
      _Log.DebugFormat("Going to apply AquaLicense Id:{0}. Profile: {1} ({2}+{3} users licensed)",
        Id, ProfileName, NamedUsers, FloatingUsers, permissions);

      // Recorded before the profile check, so a license whose profile conflicts still appears in
      // AquaLicenseInfos.
      _customerLicensesInfo.AquaLicenseInfos.Add(ToAquaLicenseInfo());

      if (_customerLicensesInfo.AquaLicenseProfileInstances.ContainsKey(ProfileCode))
      {
        LicenseProfileInstance existingInstance = _customerLicensesInfo.AquaLicenseProfileInstances[ProfileCode];
        // On a mismatch the error is logged and the user counts are left untouched. On a match the
        // counts add up: two licenses with 5 named users each give 10.
        if (!existingInstance.Profile.Matches(profile))
        {
          _Log.ErrorFormat("License with UniqueId:{0}, containing profile {1}, does not match the profile already loaded from one of other licenses.",
            SafeGetUniqueId(), profile.Name, existingInstance.Profile);
          return;
        }
        existingInstance.NamedUsers += NamedUsers;
        existingInstance.FloatingUsers += FloatingUsers;
      }
      else
      {
        _customerLicensesInfo.AquaLicenseProfileInstances.Add(ProfileCode,
          new LicenseProfileInstance()
          {
            Profile = profile,
            NamedUsers = NamedUsers,
            FloatingUsers = FloatingUsers
          });
      }
    }

    public void AutoUpgrade()
    {
      // Reset first so the flag tells whether this call upgraded.
      AutoUpgraded = false;

      Version targetVersion = Version.Parse(ReferencePermissionSet.CURRENT_PERMISSION_SCHEME_VERSION);
      // Version compares numerically per component, so "2.10" counts as newer than "2.9".
      if (Version.Parse(_PermissionSchemeVersion) < targetVersion)
      {
        // Permissions are handled as integer codes so the reference set can rewrite the list in
        // place.
        IList<int> loadedPermissions = Permissions.Cast<int>().ToList();
        if (ReferencePermissionSet.UpgradePermissions(loadedPermissions, _PermissionSchemeVersion))
        {
          // Only replaced when UpgradePermissions reports a change, and the result is deduplicated
          // and sorted by code.
          Permissions = loadedPermissions.Distinct().OrderBy(i => i).Cast<Permission>().ToList();
        }
        // The version is moved to current even when UpgradePermissions returned false.
        _PermissionSchemeVersion = ReferencePermissionSet.CURRENT_PERMISSION_SCHEME_VERSION;
        AutoUpgraded = true;
      }
    }

    public AquaLicenseInfo ToAquaLicenseInfo()
    {
      AquaLicenseInfo aquaLicenseInfo = new AquaLicenseInfo();
      aquaLicenseInfo.StartTime = StartTime;
      aquaLicenseInfo.ExpiryTime = ExpiryTime;
      aquaLicenseInfo.ProfileCode = ProfileCode;
      aquaLicenseInfo.ProfileName = ProfileName;
      // The same list reference is assigned, so the info and the license share one Permissions
      // list.
      aquaLicenseInfo.Permissions = Permissions;
      aquaLicenseInfo.NamedUsers = NamedUsers;
      aquaLicenseInfo.FloatingUsers = FloatingUsers;
      return aquaLicenseInfo;
    }
  }
}
