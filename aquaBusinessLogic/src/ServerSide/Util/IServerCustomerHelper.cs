using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.ServerSide.Util
{
  /// <summary>
  /// Checks on the customer a call is made for.
  /// </summary>
  public interface IServerCustomerHelper
  {
    /// <summary>
    /// Throws when the customer is inactive or its trial has expired.
    /// </summary>
    void EnsureCustomerIsActive(Customer customer, bool includeLoginIncident = false);
  }
}
