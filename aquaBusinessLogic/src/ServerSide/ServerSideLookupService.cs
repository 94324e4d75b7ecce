using System;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.Interfaces;
using aqua.Services.Lookup;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Lookups on the server: users from the current customer database, field values from the
    /// customer's field value cache. A background task that works on behalf of a user (for example
    /// a batch update) runs its lookups inside a <see cref="ThreadStaticUserWrapper"/>, which
    /// makes that user's rights the current ones of the thread.
    /// </summary>
    public class ServerSideLookupService : ILookupService
    {
        [ThreadStatic]
        private static IUserRightsInCustomer _CurrentUserRights;

        public User GetUserById(int _userId)
        {
            return UserDataManager.GetUserInfo(_userId, false);
        }

        public FieldValue GetFieldValueById(int _fieldValueId)
        {
            return BaseObjectDataManager.GetFieldValue(_fieldValueId);
        }

        /// <summary>
        /// Makes the given rights the thread's current ones until disposed; wrappers nest.
        /// </summary>
        public sealed class ThreadStaticUserWrapper : IDisposable
        {
            private readonly IUserRightsInCustomer _previous;
            private bool _disposed;

            public ThreadStaticUserWrapper(IUserRightsInCustomer _userRights)
            {
                _previous = _CurrentUserRights;
                _CurrentUserRights = _userRights;
            }

            public void Dispose()
            {
                if (!_disposed)
                {
                    _CurrentUserRights = _previous;
                    _disposed = true;
                }
            }
        }
    }
}
