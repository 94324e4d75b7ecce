/*
 * Logs in either by user name and password passed as byte arrays or by SAML XML, each in its own
 * transaction, with a client id and a previous session id.
 */
using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerAuthorizationManager
	{
		LoginResult LoginRegularInOwnTransaction(byte[] _userName, byte[] _password, bool _getUserData, string _clientId, string _reloginPreviousSessionId);
		LoginResult LoginSAMLInOwnTransaction(string xml, bool _getUserData, string _clientId, string _reloginPreviousSessionId);
	}
}
