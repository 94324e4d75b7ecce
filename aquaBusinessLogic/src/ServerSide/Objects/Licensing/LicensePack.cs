/*
 * Serializable container that holds a list of licenses of any License subtype.
 */
namespace aqua.BusinessLogic.ServerSide.Objects.Licensing
{
  using System.Collections.Generic;
  using System.Runtime.Serialization;

  [DataContract]
  public class LicensePack
  {
    protected List<License> _Licenses = new List<License>();

    [DataMember]
    public List<License> Licenses { get => _Licenses; set => _Licenses = value; }
  }
}
