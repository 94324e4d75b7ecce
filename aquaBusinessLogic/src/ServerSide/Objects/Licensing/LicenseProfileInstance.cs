namespace aqua.BusinessLogic.ServerSide.Objects.Licensing
{
  using System;
  using aqua.Dto.RightsManagement;

  /// <summary>
  /// A licensed profile of a customer with the user counts of all its licences added up.
  /// </summary>
  [Serializable]
  public class LicenseProfileInstance
  {
    public LicenseProfile Profile { get; set; }

    public int NamedUsers { get; set; }

    public int FloatingUsers { get; set; }
  }
}
