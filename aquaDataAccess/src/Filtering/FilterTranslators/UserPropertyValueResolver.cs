/*
 * Maps a user's full name to a user id for filter values. The constructor loads the project's
 * users plus the unknown user, replacing lazy-load proxies with session-loaded objects. Names
 * outside the project are looked up one at a time and remembered.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using aqua.Dto;
using aqua.LazyLoadSupport;

namespace aqua.DataAccess.Filtering.FilterTranslators
{
	public class UserPropertyValueResolver
	{
		private IList<User> _ProjectUsers;
		private IDictionary<string, User> _AdditionalUsers;

		public UserPropertyValueResolver(int _projectId)
		{
			ISession session = NHibernateHelper.GetCurrentSession();

			_ProjectUsers = UserDataManager.GetProjectUsers(_projectId, true);
			_ProjectUsers.Add(User.UnknownUser);
			_AdditionalUsers = new Dictionary<string, User>();
			IList<User> users = new List<User>();
			foreach (User user in _ProjectUsers)
			{
				if (user is ILazyLoadProxy)
				{
					session.Evict(user);
					users.Add(session.Get<User>(user.Id));
				}
				else
				{
					users.Add(user);
				}
			}

			_ProjectUsers = users; 
		}

		public int GetValue(string _fullName)
		{			
			// Null or empty names, and names that resolve to no user, map to the unknown user's
			// id.
			if (String.IsNullOrEmpty(_fullName))
			{
				return User.UnknownUser.Id;
			}
			foreach (User user in _ProjectUsers)
			{
				if (user.FullName == _fullName)
				{
					return user.Id;
				}
			}
			// Misses are cached as null, so a repeated unknown name returns the unknown user's id
			// without another query.
			if (_AdditionalUsers.ContainsKey(_fullName))
			{
				User additional = _AdditionalUsers[_fullName];
				if (additional == null)
				{
					return User.UnknownUser.Id;
				}
				else
				{
					return additional.Id;
				}
			}
			User u = UserDataManager.GetUserByFullname(_fullName);
			_AdditionalUsers[_fullName] = u;
			if (u == null)
			{
				return User.UnknownUser.Id;
			}
			else
			{
				return u.Id;
			}
		}		
	}
}
