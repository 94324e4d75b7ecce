/*
 * Serializable holder for one licence's validity period, profile, permissions and named and
 * floating user counts, carried in the Licenses lists of both manageable-user results for the user
 * administration.
 */
namespace aqua.BusinessLogic.ServerSide.Objects.Licensing
{
  using System;
  using System.Collections.Generic;
  using aqua.Dto.RightsManagement;

  /// <summary>
  /// What the user administration shows of one user licence.
  /// </summary>
  [Serializable]
  public class AquaLicenseInfo
  {
    public DateTime StartTime { get; set; }

    public DateTime ExpiryTime { get; set; }

    public string ProfileCode { get; set; }

    public string ProfileName { get; set; }

    public IList<Permission> Permissions { get; set; }

    public int NamedUsers { get; set; }

    public int FloatingUsers { get; set; }
  }
}
