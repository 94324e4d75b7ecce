/*
 * Names the license format versions, ordered from oldest to newest.
 */
namespace aqua.BusinessLogic.ServerSide.Objects.Licensing {
    public enum LicenseVersion {
        V1_0,
        V1_1,
        V2_0
    }
}
