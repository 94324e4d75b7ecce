/*
 * Guards against work for customers that are inactive or temporarily disabled by throwing a
 * PermissionException.
 */
using aqua.Dto;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.Utils;

using System;


namespace aqua.BusinessLogic.ServerSide.Util
{
  public class ServerCustomerHelper : IServerCustomerHelper
  {

    public void EnsureCustomerIsActive(Customer customer, bool includeLoginIncident = false)
    {
      if (customer == null)
      {
        throw new ArgumentNullException("customer");
      }

      // Returning normally is the only success path; an active but temporarily disabled customer
      // still throws.
      if (customer.CustomerStatus.IsActive() && !customer.IsTemporarilyDisabled)
      {
        return;
      }

      // Only TrialExpired gets the trial message; every other failing case, temporary disabling
      // included, reads as deactivated and, with includeLoginIncident, gets CustomerDisabled.
      var message = customer.CustomerStatus == CustomerStatus.TrialExpired ?
        "Trial period is expired" : "Customer is deactivated";

      var exceptionType = PermissionExceptionType.CustomerError;
      if (!includeLoginIncident)
      {
        throw new PermissionException(message, exceptionType);
      }


      var loginIncidentReason = (customer.CustomerStatus == CustomerStatus.TrialExpired) ?
        LoginIncidentReason.TrialExpired : LoginIncidentReason.CustomerDisabled;

      throw new PermissionException(message, exceptionType, loginIncidentReason);
    }
  }
}
