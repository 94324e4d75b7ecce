using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// The membership of a user in a customer, with his customer role.
    /// </summary>
    [Serializable]
    public class CustomerUserAssignment
    {
        public virtual int Id { get; set; }

        public virtual int CustomerId { get; set; }

        public virtual User User { get; set; }

        public virtual Role Role { get; set; }
    }
}
