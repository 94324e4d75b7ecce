using System;
using System.Collections.Generic;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// A customer (tenant) with its users.
    /// </summary>
    [Serializable]
    public class Customer
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        /// <summary>
        /// Short name of the customer account.
        /// </summary>
        public virtual string Account { get; set; }

        /// <summary>
        /// Names the customer's own database (and blob container) when customers have separate ones.
        /// </summary>
        public virtual string DatabaseSuffix { get; set; }

        public virtual bool UseExternalAttachmentStorage { get; set; }

        public virtual CustomerStatus CustomerStatus { get; set; }

        /// <summary>
        /// Set while the customer is switched off for maintenance.
        /// </summary>
        public virtual bool IsTemporarilyDisabled { get; set; }

        public virtual IList<CustomerUserAssignment> UserAssignments { get; set; } = new List<CustomerUserAssignment>();
    }
}
