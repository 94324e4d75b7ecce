/*
 * Resolves filter variables for one user loaded at construction: "ME" gives the user's full name,
 * "CURRENT_RELEASE" a fixed string, and any other name null.
 */
using aqua.Dto;
using aqua.Variables;
namespace aqua.DataAccess.Filtering.Variables {
	public class ServerVariableResolver : IVariableResolver {

		private User _User;

		public ServerVariableResolver(int _userId) {
			 _User = UserDataManager.GetUserInfo(_userId, false);
        }

		public object ResolveVariable(string _name) {
			if (_name == "ME") return this._User.FullName;
			if (_name == "CURRENT_RELEASE") return "1.1";
			return null;
		}
	}
}
