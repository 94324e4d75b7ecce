/*
 * Declares customer, role and customer-user assignment queries, plus a customer status update.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestScenarios;
using aqua.Exceptions;
using aqua.Utils;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;

namespace aqua.DataAccess
{
    /// <summary>
    /// Customers, roles and user assignments, implemented by RightsManagementDataManager.
    /// </summary>
    public interface IRightsManagementDataManager
    {
        /// <summary>
        /// Returns one assignment for a user id, not a list.
        /// </summary>
        CustomerUserAssignment GetCustomerUserAssignmentForUserId(int userId);
        IList<Role> GetRolesForProjectsInCustomer(int customerId);
        IList<Customer> GetAllCustomers();
        /// <summary>
        /// Takes a CustomerStatus value and returns nothing.
        /// </summary>
        void UpdateCustomerStatus(int customerId, CustomerStatus status);
    }
}
