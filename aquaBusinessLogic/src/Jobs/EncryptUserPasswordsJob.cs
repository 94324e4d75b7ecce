/*
 * Replaces each clear-text user password in the customer's database with the result of
 * aquaCrypto.getDbCredentialFormat and clears the clear-text flag. All users are saved in one
 * read-write scope that is committed after the loop, so an exception partway leaves the updates
 * uncommitted.
 */
using System;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using Microsoft.Extensions.Logging;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
	internal class EncryptUserPasswordsJob : CustomerJobBase
	{
		private const int _passwordOffset = 10;
		private readonly ISessionScopeProvider _sessionScopeProvider;
		private readonly IUserDataManager _userDataManager;

		public EncryptUserPasswordsJob(IMultiCustomerDatabaseIterator databaseIterator, ISessionScopeProvider sessionScopeProvider, IUserDataManager userDataManager, ILogger<EncryptUserPasswordsJob> logger)
			: base(databaseIterator, logger)
		{
			_sessionScopeProvider = sessionScopeProvider;
			_userDataManager = userDataManager;
		}

		protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
		{
			using (var scope = _sessionScopeProvider.CreateReadWriteSessionScope())
			{
				foreach (var user in _userDataManager.GetClearTextPasswords())
				{
					var passwordAsString = user.Password;
					// The UTF-16 bytes are placed after _passwordOffset zero bytes. For example, a
					// 3-character password gives 6 bytes, which are copied into a 16-byte array
					// starting at index 10.
					var passwordBytes = System.Text.Encoding.Unicode.GetBytes(passwordAsString);
					var encryptionInput = new byte[passwordBytes.Length + _passwordOffset];
					Array.Copy(passwordBytes, 0, encryptionInput, _passwordOffset, passwordBytes.Length);

					// The user Id is passed together with the padded bytes.
					user.Password = aquaCrypto.getDbCredentialFormat(encryptionInput, user.Id);
					user.ClearTextPassword = false;

					scope.SaveOrUpdate(user);
				}

				scope.Commit();
				return true;
			}
		}
	}
}
