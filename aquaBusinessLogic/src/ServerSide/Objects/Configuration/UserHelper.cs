using System.Linq;

namespace aqua.BusinessLogic.ServerSide.Objects.Configuration
{
	/// <summary>
	/// Rules for user data set by administrators.
	/// </summary>
	public static class UserHelper
	{
		/// <summary>
		/// Minimal length of a user password.
		/// </summary>
		public const int MIN_PASSWORD_LENGTH = 8;

		/// <summary>
		/// A password is strong enough with at least 8 characters from at least three of the four
		/// classes upper case, lower case, digits and other characters.
		/// </summary>
		public static bool AcceptableUserPasswordComplexity(string _password)
		{
			if (_password == null || _password.Length < MIN_PASSWORD_LENGTH)
			{
				return false;
			}
			int classes = 0;
			if (_password.Any(char.IsUpper)) classes++;
			if (_password.Any(char.IsLower)) classes++;
			if (_password.Any(char.IsDigit)) classes++;
			if (_password.Any(c => !char.IsLetterOrDigit(c))) classes++;
			return classes >= 3;
		}
	}
}
