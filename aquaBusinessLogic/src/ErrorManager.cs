/*
 * Records a client-reported error on the server. The exception goes to the ClientError log4net
 * logger together with the reporting user's login and full name. The client's log text is written
 * to a new file in the server log directory, and that file's path is included in the log entry.
 */
using System;
using System.IO;
using log4net;
using aqua.Exceptions;
using aqua.Dto;
using aqua.Remoting;
using aqua.Interfaces;
using aqua.DataAccess;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess.NHibernateSupport;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;

namespace aqua.BusinessLogic
{
    [ExposeRemoting(SoapUrl = "ErrorManager.soap")]
    public class ErrorManager : MarshalByRefObject, IErrorManager
    {
        /// <summary>
        /// A named logger, so client errors can be routed separately in the log4net configuration.
        /// </summary>
        private static ILog _Log = LogManager.GetLogger("ClientError");
        private readonly IServerDirectoryHelper _serverDirectoryHelper;
        public ErrorManager()
            : this(ServiceLocator.ServiceProvider.GetRequiredService<IServerDirectoryHelper>())
        {
        }

        public ErrorManager(IServerDirectoryHelper serverDirectoryHelper)
        {
            _serverDirectoryHelper = serverDirectoryHelper;
        }

        #region IErrorManager members

        public void ReportError(Exception _ex, string _log)
        {
            var userRightsInCustomer = ServerRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
            using (new ReadOnlySessionScope()) {
                //Retrieve user to log username and fullname
                var user = UserDataManager.GetUserInfo(userRightsInCustomer.UserId, false);
                // For example, user 42 gets a name like UserId_42_ followed by a random
                // Path.GetRandomFileName part and .txt, so repeated reports from one user do not
                // collide.
                string fileName = string.Format("UserId_{0}_{1}.txt", userRightsInCustomer.UserId, Path.GetRandomFileName());
                var fullFilePath = Path.Combine(_serverDirectoryHelper.LogsDirectory, fileName);
                _Log.Error("User login name: " + user.UserName + ", User full name: " + user.FullName + " " + fullFilePath, _ex);
                using (Stream str = new FileStream(fullFilePath, FileMode.Create)) {
                    using (StreamWriter writer = new StreamWriter(str)) {
                        writer.Write(_log);
                        writer.Flush();
                        writer.Close();
                    }
                }
            }
        }

        #endregion
    }
}
