/*
 * Saves and copies report definitions and keeps one process-wide list of server-side report
 * plugins. The static constructor fills that list by scanning the plugin directory. It accepts
 * only assemblies whose Authenticode signature checks out against a fixed public key, and creates
 * each plugin type with its parameterless constructor; later calls to the loader append to the
 * same list. Saving an existing definition first confirms the caller's edit mode and an unchanged
 * version. It then increments the version and hands the object to the current NHibernate session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DataAccess.Reports;
using aqua.DI;
using aqua.Dto.Reports.Plugins;
using aqua.Dto.Reports.Store;
using aqua.Exceptions;
using log4net;
using Mono.Security.Authenticode;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerReportManager : IServerReportManager
    {
        // ReSharper disable once InconsistentNaming
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerReportManager));

        /// <summary>
        /// Static, so every instance shares it. GetServerSideReportPlugins hands out this list
        /// itself rather than a copy, and later loader runs add to it.
        /// </summary>
        private static IList<IServerSideReportPlugin> _ServerSideReportPlugins;

        private readonly IReportDataManager _reportDataManager;

        /// <summary>
        /// Runs once, before the type is first used, so plugins are loaded even if no instance is
        /// ever created.
        /// </summary>
        static ServerReportManager()
        {
            LoadServerSideReportPlugins();
        }

        public ServerReportManager(IReportDataManager reportDataManager)
        {
            _reportDataManager = reportDataManager;
        }

        public void SaveReportDefinition(ReportDefinition _def, bool _finishEditMode, string _sessionId, int _userId)
        {
            // An Id of 0 means a new definition, which needs no edit-mode or version check.
            if (_def.Id != 0)
            {
                // With _finishEditMode set, the edit mode is finished as part of the save;
                // otherwise it is only checked.
                if (_finishEditMode)
                    new ReportDefinitionLockingManager().FinishEditMode(_def.Id, _sessionId, _userId);
                else
                    new ReportDefinitionLockingManager().CheckEditMode(_def.Id, _sessionId, _userId);

                var info = _reportDataManager.GetReportDefinitionInfo(_def.Id);
                // Optimistic concurrency: the client must send back the version it loaded.
                // Example: stored version 4 and sent version 4 saves as 5, after which a second
                // client still holding 4 fails here.
                if (info.Version != _def.Version)
                {
                    throw new ObjectModifiedInBetweenException("Report definition has been modified");
                }

                if (info.ProjectId != _def.ProjectId)
                {
                    throw new PermissionException("changing project of report definition not allowed");
                }
                // Removes the loaded info object from the NHibernate session, so only _def is
                // tracked when SaveOrUpdate runs below.
                NHibernateHelper.GetCurrentSession().Evict(info);
            }

            // Saving always takes a definition out of the recycle bin, including one that was
            // there before.
            _def.InRecycleBin = false;

            if (_def.Owner == null ||          // asign owner if it is missing
                _def.Private)                  // or if report is private
            {                                  // (normally owner is from DropDown and is already assigned)
                                               // (if the report is private it is not possible to select the owner from DropDown)
                _def.Owner = UserDataManager.GetUserInfo(_userId, false);
            }

            // New definitions are incremented too, so a new one is stored with its incoming
            // version plus one.
            _def.Version++;
            NHibernateHelper.GetCurrentSession().SaveOrUpdate(_def);
        }

        public void SaveReportDefinitionWithReacquire(ReportDefinition _def, bool _finishEditMode, string _sessionId, int _userId)
        {
            try
            {
                SaveReportDefinition(_def, _finishEditMode, _sessionId, _userId);
            }
            catch (ObjectLockedException)
            {
                // ObjectLockedException is passed on unchanged; only ObjectLockExpiredException is
                // recovered below.
                throw;
            }catch (ObjectLockExpiredException)
            {
                // Starts edit mode again and retries the save once. An exception from the retry
                // propagates to the caller.
                new ReportDefinitionLockingManager().StartEditMode(_def.Id, _sessionId, _userId);
                SaveReportDefinition(_def, _finishEditMode, _sessionId, _userId);
            }
        }

        public IList<IServerSideReportPlugin> GetServerSideReportPlugins()
        {
            return _ServerSideReportPlugins;
        }


        public static void LoadServerSideReportPlugins()
        {
            // Plugins found in this run are collected here first and merged into the shared list
            // at the end.
            var loadedPlugins = new List<IServerSideReportPlugin>();
            var dirProvider = DI.ServiceLocator.ServiceProvider.GetRequiredService<IServerDirectoryHelper>();
            // A missing plugin directory yields no plugins rather than an error.
            if (Directory.Exists(dirProvider.ReportPluginsDirectory))
            {
                var pluginDirInfo = new DirectoryInfo(dirProvider.ReportPluginsDirectory);
                foreach (var fileInfo in pluginDirInfo.GetFiles("*.dll"))
                {

                    try
                    {
                        var name = AssemblyName.GetAssemblyName(fileInfo.FullName);
                        // Files whose assembly identity matches an assembly already in the
                        // AppDomain are skipped. This is why calling the loader again does not add
                        // the same plugins twice.
                        if (!AppDomain.CurrentDomain.GetAssemblies().Any(assembly => AssemblyName.ReferenceMatchesDefinition(name, assembly.GetName())))
                        {
                            _Log.DebugFormat("Loading new server-side report plugin assembly {0}", name.FullName);

                            try
                            {
                                // CreateFromSignedFile throws CryptographicException for an
                                // unsigned file; it checks neither the signature nor the file's
                                // hash. SignedCms.CheckSignature throws CryptographicException when
                                // the signature over the signed content is wrong; Authenticode
                                // reason 2 means the file's hash differs from the signed one, and
                                // reason 1 that the check stopped on an error (hiding a reason 2).
                                var publicKeyString = X509Certificate.CreateFromSignedFile(fileInfo.FullName).GetPublicKeyString();
                                var authenticode = new AuthenticodeDeformatter(fileInfo.FullName);
                                var signedCms = new SignedCms();
                                signedCms.Decode(authenticode.Signature);
                                signedCms.CheckSignature(true);
                                // A plugin is accepted only when its signing certificate's public
                                // key equals the fixed key string and Authenticode reported
                                // neither a hash mismatch nor an aborted check.
                                if(publicKeyString == null || publicKeyString != "3082010A02820101009FD39CFD94B344109B2173A3FD26EEDB35AA7970E72C91353FB63ADB19146B3142DA0FF8F363FE12B58526B4ABBF1A49CB2D36798D2162DFAC8053A398416B9E2A0AE497BC6D0BA7CDA1CD51C821F1686C77D31A65A7D7846CCD57B5F6542ADFD8CE6C720D206C91165C5C943AA2E457B2D86E49EBA39CF270BC9D875154A756ED82152A361E89A5C95E6FD91FAC3964B41A6751AEC43D1F4BADB25FE3843AB9E4BAB8879A9E3E719F274848F6991ACF7617D6D9340D93280E50998BA23E77A1E1693147E375C32CE6B4CF093B7A6486349789A61171CDD9CB60F05A3BAD44880C0172E732E3D442389DB80AE5B32E18BEA4FDE0D3C7B39827AB8813ECD80C847DCEF8D0BB" || authenticode.Reason is 1 or 2)
                                {
                                    _Log.WarnFormat("Server-side report plugin assembly {0} is not signed or signed with invalid key.", name.FullName);
                                    continue; //refuses to load plugin - it is expected that only valid plugins will be deliverd with the aquaplanner client
                                }
                            }
                            catch (CryptographicException e)
                            {
                                _Log.WarnFormat("Server-side report plugin assembly {0} is not signed.", name.FullName);
                                _Log.Debug("Exception:", e);
                                continue; //refuses to load plugin - it is expected that only valid plugins will be deliverd with the aquaplanner client
                            }

                            // The assembly is loaded by its name, after the signature checks on
                            // the file have passed.
                            var assembly = Assembly.Load(name);
                            foreach (var type in assembly.GetTypes())
                            {
                                if (typeof(IServerSideReportPlugin).IsAssignableFrom(type))
                                {
                                    _Log.DebugFormat("Server-side report plugin type found: {0}", type.FullName);
                                    // Every type assignable to the interface is created through
                                    // its parameterless constructor. If one lacks such a
                                    // constructor, the exception is caught below and the remaining
                                    // types of that file are skipped. Plugins already created from
                                    // that file stay in the list.
                                    var plugin = (IServerSideReportPlugin)type.GetConstructor(new Type[0]).Invoke(new object[0]);
                                    loadedPlugins.Add(plugin);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An error for one file is logged and the scan moves on to the next file.
                        var msg = string.Format("Cannot load server-side report plugin assembly from file {0}", fileInfo.FullName);
                        _Log.Error(msg, e);
                    }
                }
            }

            // The first run sets the list, and later runs append to it rather than replace it.
            if (_ServerSideReportPlugins == null)
            {
                _ServerSideReportPlugins = loadedPlugins;
            }
            else
            {
                loadedPlugins.ForEach(plugin => { _ServerSideReportPlugins.Add(plugin); });
            }
        }

        #region Project Copying

        /// <summary>
        /// Copies every report definition of the source project into the target project. Each one
        /// is loaded in full, turned into a transient copy, pointed at the target project and
        /// saved.
        /// </summary>
        public void CopyReportDefinitionsBetweenProjects(int _sourceProjectId, int _targetProjectId)
        {
            var srcReportDefinitions = _reportDataManager.GetAllProjectReportDefinitions(_sourceProjectId);

            foreach (var srcInfo in srcReportDefinitions)
            {
                var srcDef = _reportDataManager.GetReportDefinition(srcInfo.Id);
                var srcCopy = srcDef.GetTransientCopy();
                srcCopy.ProjectId = _targetProjectId;

                // As in SaveReportDefinition, the version is incremented before SaveOrUpdate, so
                // each copy starts one above its source definition's version.
                srcCopy.Version++;
                NHibernateHelper.GetCurrentSession().SaveOrUpdate(srcCopy);
            }
        }

        #endregion Project Copying 
    }
}
