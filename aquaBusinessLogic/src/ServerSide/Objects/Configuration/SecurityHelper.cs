using System;
using System.Security.Cryptography;

namespace aqua.BusinessLogic.ServerSide.Objects.Configuration
{
	/// <summary>
	/// Security helpers of the user administration.
	/// </summary>
	public static class SecurityHelper
	{
		private const int TOKEN_BYTES = 32;

		/// <summary>
		/// A new random login token (32 bytes from the system's cryptographic random source, as
		/// URL-safe Base64 without padding).
		/// </summary>
		public static string GenerateToken()
		{
			byte[] bytes = new byte[TOKEN_BYTES];
			using (var rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}
	}
}
