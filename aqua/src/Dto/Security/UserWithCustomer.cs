/*
 * Pairs a user id with a customer id as a value key: two instances with the same ids are equal and
 * share a hash code.
 */
using System;

namespace aqua.Dto.Security
{
    /// <summary>
    /// A user in a customer; key of the sessions of a user.
    /// </summary>
    [Serializable]
    public class UserWithCustomer
    {
        public UserWithCustomer()
        {
        }

        public UserWithCustomer(int _userId, int _customerId)
        {
            UserId = _userId;
            CustomerId = _customerId;
        }

        public virtual int UserId { get; set; }

        public virtual int CustomerId { get; set; }

        public override bool Equals(object _other)
        {
            UserWithCustomer other = _other as UserWithCustomer;
            return other != null && other.UserId == UserId && other.CustomerId == CustomerId;
        }

        public override int GetHashCode()
        {
            // The multiplication binds before the XOR. For example, user 1 and customer 2 give 397
            // ^ 2 = 399.
            return UserId * 397 ^ CustomerId;
        }
    }
}
