/*
 * Declares user data access: user info and photo, passwords, login tokens with expiry times,
 * lookups by user name at login, active sessions, and users of a customer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text.RegularExpressions;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Bookmark;
using aqua.Dto.RightsManagement;
using aqua.Dto.Welcome;
using aqua.Exceptions;
using aqua.DataAccess.Util;
using aqua.Utils;
using aqua.Utils.Extensions;
using NHibernate;
using NHibernate.Criterion;
using log4net;
using System.Linq;

namespace aqua.DataAccess
{
    /// <summary>
    /// User data, passwords, login tokens and sessions, implemented by UserDataManager.
    /// </summary>
    public interface IUserDataManager
    {
        User GetUserInfo(int _userId, bool _complete);
        UserPassword GetUserPassword(int userId);
        void SetUserPhoto(int _userId, ScreenShot screenshot);
        /// <summary>
        /// expiresAt is a DateTime. GetValidUserLoginTokens returns a user's tokens as
        /// AquaUserToken objects.
        /// </summary>
        void AddNewUserLoginToken(int userId, string token, DateTime expiresAt);
        IList<AquaUserToken> GetValidUserLoginTokens(int userId);
        void SetUserInfo(int userId, UserInfo userInfo);
        IList<UserPassword> GetClearTextPasswords();
        /// <summary>
        /// Both of these look up by user name: this one returns a UserOnLogin, the next a full
        /// User.
        /// </summary>
        UserOnLogin LoginGetUserOnLogin(string userName);
        User LoginGetUser(string userName);
        IList<UserSession> GetActiveUserSessions();
        /// <summary>
        /// Takes no arguments, so it applies to all user sessions at once.
        /// </summary>
        void SetAllUserSessionsInactive();
        /// <summary>
        /// includeDeleted decides whether deleted users are part of the result. Returns an
        /// ICollection rather than an IList.
        /// </summary>
        ICollection<User> GetUsersByCustomerId(int customerId, bool includeDeleted);
    }
}
