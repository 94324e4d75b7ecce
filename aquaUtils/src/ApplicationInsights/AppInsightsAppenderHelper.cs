/*
 * Attaches one shared Application Insights log4net appender, which writes only the message text,
 * to each given logger.
 */
using System.Diagnostics;
using log4net;
using log4net.Appender;
using log4net.Layout;
using Microsoft.ApplicationInsights.Extensibility;
using System.Collections.Specialized;
using log4net.Core;

namespace aqua.Utils.ApplicationInsights
{
    public static class AppInsightsAppenderHelper
    {
        public static void AttachAppInsightsAppender(NameValueCollection appSettings, params ILogger[] loggers)
        {
            // The appender is still attached when a debugger is attached, even without the
            // connection setting.
            if (appSettings["ApplicationInsightsConnection"] == null && !Debugger.IsAttached)
            {
                return;
            }

            var layout = new PatternLayout("%message");
            // ActivateOptions must run after properties are set and before use.
            layout.ActivateOptions();

            var appender = new Microsoft.ApplicationInsights.Log4NetAppender.ApplicationInsightsAppender
            {
                Layout = layout
            };

            appender.ActivateOptions();
            // Each logger must implement IAppenderAttachable, or the cast throws.
            foreach (var logger in loggers)
            {
                ((IAppenderAttachable)logger).AddAppender(appender);
            }
        }
    }
}
