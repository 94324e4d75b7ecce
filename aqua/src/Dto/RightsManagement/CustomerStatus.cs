using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// State of a customer (tenant).
    /// </summary>
    [Serializable]
    public enum CustomerStatus
    {
        Active = 0,
        Trial = 1,
        /// <summary>The trial ended: the customer is loaded, but nobody can log in.</summary>
        TrialExpired = 2,
        /// <summary>Switched off by the operator: not loaded.</summary>
        Disabled = 3,
        /// <summary>Loading the customer failed: not loaded.</summary>
        Failed = 4,
    }
}

namespace aqua.Utils
{
    using aqua.Dto.RightsManagement;

    /// <summary>
    /// What a <see cref="CustomerStatus"/> means for the server.
    /// </summary>
    public static class CustomerStatusExtensions
    {
        /// <summary>
        /// True for the states whose customer the server keeps loaded (active, trial, expired trial).
        /// </summary>
        public static bool IsLoaded(this CustomerStatus _status)
        {
            return _status == CustomerStatus.Active || _status == CustomerStatus.Trial || _status == CustomerStatus.TrialExpired;
        }

        /// <summary>
        /// True for the states in which the customer can be used (active, trial).
        /// </summary>
        public static bool IsActive(this CustomerStatus _status)
        {
            return _status == CustomerStatus.Active || _status == CustomerStatus.Trial;
        }
    }
}
