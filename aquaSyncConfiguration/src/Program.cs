/*
 * Starts the configuration tool. It hooks a handler for unhandled UI-thread exceptions, adds a
 * size-rolling log file alongside log4net's basic setup, installs an empty service provider, and
 * sets up skins and two name placeholders. It then shows a login form. Only after a successful
 * login does it start KeepAlive, fix the main thread's UI culture to en-US and run the sync
 * browser form. Once that form closes, it attempts a logout and only logs a warning if that fails.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using aqua;
using aqua.DI;
using aqua.Dto.Customization;
using aqua.Utils;

using DevExpress.Skins;
using DevExpress.XtraEditors;

using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using aquaSyncConfiguration.Forms.Exceptions;
using aquaSyncConfiguration.ManagerClasses;
using Microsoft.Extensions.DependencyInjection;

namespace aquaSyncConfiguration
{
    internal static class Program
    {
        private static ILog _Log = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Created once and shared by the main thread and by SetUICurrentCultureForThread, so every
        /// thread gets the same en-US instance.
        /// </summary>
        private static CultureInfo _UICulture = CultureInfo.CreateSpecificCulture("en-US");

        [STAThread]
        private static void Main()
        {
            // Attached before the first Application.Run, so exceptions on the UI thread of both
            // the login form and the main form reach the handler.
            Application.ThreadException += Application_ThreadException;
            SetupDynamicLog4NetConfiguration();

            // The collection is empty, so the provider has no registered services to resolve.
            ServiceLocator.SetServiceProvider(new ServiceCollection().BuildServiceProvider());

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            SkinManager.EnableFormSkins();
            DevExpress.LookAndFeel.UserLookAndFeel.Default.SetSkinStyle("DevExpress Style");
            ItemNameSubstitution.Initialize(
                new ItemNameDict()
                {
                    Dict =
                        {
                            ["[AQUA]"] = "aqua",
                            ["[PROTOCOL]"] = "aqua"
                        }
                }
                );

            using (SimpleLogin oSimpleLogin = new SimpleLogin())
            {
                Application.Run(oSimpleLogin);
                // LoggedIn is read while the form still exists inside the using block. If the user
                // closes the form without logging in, Main returns and nothing below runs.
                if (!oSimpleLogin.LoggedIn)
                    return;
            }

            KeepAlive.Start();

            //Um Multi-Threaded Culture-Bugs zu workarounden muss man das hier explizit ansagen
            //(die meisten eingebauten Controls nutzen einen Worker-Thread)
            Thread.CurrentThread.CurrentUICulture = _UICulture;

            // Blocks until the browser form closes; the logout below runs only after that.
            Application.Run(new FormSyncBrowser());

            try
            {
                InterfaceManager.UserManager.LogOut(null);
            }
            catch (Exception ex)
            {
                _Log.Warn("Logout failed", ex);
            }
        }

        private static void SetupDynamicLog4NetConfiguration()
        {
            string logFileName = Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "garsanor_GmbH", "aquaSyncConfigurator"), $"aquaSyncConfigurator.{Assembly.GetExecutingAssembly().GetName().Version}.log");
            // Configures the root logger with a console appender; the file appender is added to
            // the same root at the end.
            log4net.Config.BasicConfigurator.Configure();
            RollingFileAppender fileAppender = new RollingFileAppender();

            PatternLayout patternLayout = new PatternLayout();
            patternLayout.ConversionPattern = "%date{dd.MM.yyyy HH:mm:ss,fff} [%thread] %-5level %logger - %message%newline";
            patternLayout.ActivateOptions();

            fileAppender.Threshold = Level.Debug;
            fileAppender.Layout = patternLayout;
            fileAppender.AppendToFile = true;
            // With size rolling, once the file reaches 10MB it is rolled to a numbered backup, and
            // at most 4 backups are kept.
            fileAppender.RollingStyle = RollingFileAppender.RollingMode.Size;
            fileAppender.MaxSizeRollBackups = 4;
            fileAppender.MaximumFileSize = "10MB";
            fileAppender.StaticLogFileName = true;
            fileAppender.DatePattern = "yyyyMMdd";
            fileAppender.File = logFileName;
            // Must be called after all properties are set, because it opens the file with those
            // settings.
            fileAppender.ActivateOptions();

            var h = (Hierarchy)LogManager.GetRepository();
            h.Root.AddAppender(fileAppender);
        }

        public static void SetUICurrentCultureForThread(Thread _thread)
        {
            //Um Multi-Threaded Culture-Bugs zu workarounden muss man das hier explizit ansagen
            //(die meisten eingebauten Controls nutzen einen Worker-Thread)
            _thread.CurrentUICulture = _UICulture;
        }

        /// <summary>
        /// Logs the exception, then shows it in a modal dialog; after the dialog closes, the
        /// message loop carries on.
        /// </summary>
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            _Log.Error("Unexpected error occured", e.Exception);
            using (FormUnexpectedProblem o = new FormUnexpectedProblem(e.Exception))
            {
                o.ShowDialog();
            }
        }
    }
}
