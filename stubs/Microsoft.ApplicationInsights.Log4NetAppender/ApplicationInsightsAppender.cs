// Small stand-in for the Microsoft.ApplicationInsights.Log4NetAppender library, written from the project's callers.
using log4net.Appender;
using log4net.Core;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Microsoft.ApplicationInsights.Log4NetAppender
{
    /// <summary>
    /// Sends log4net events to Application Insights: events with an exception as exception telemetry, the others
    /// as traces, with the level mapped to the severity and logger/thread as properties.
    /// </summary>
    public class ApplicationInsightsAppender : AppenderSkeleton
    {
        private TelemetryClient _telemetryClient;

        /// <summary>
        /// Connection string of the Application Insights resource (if not set: the active configuration's).
        /// </summary>
        public string ConnectionString { get; set; }

        public override void ActivateOptions()
        {
            base.ActivateOptions();
#pragma warning disable 618
            TelemetryConfiguration configuration = TelemetryConfiguration.Active;
#pragma warning restore 618
            if (!string.IsNullOrEmpty(ConnectionString))
            {
                configuration = TelemetryConfiguration.CreateDefault();
                configuration.ConnectionString = ConnectionString;
            }
            _telemetryClient = new TelemetryClient(configuration);
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (_telemetryClient == null)
                ActivateOptions();

            string message = RenderLoggingEvent(loggingEvent);
            SeverityLevel severity = GetSeverity(loggingEvent.Level);
            if (loggingEvent.ExceptionObject != null)
            {
                var exceptionTelemetry = new ExceptionTelemetry(loggingEvent.ExceptionObject)
                {
                    SeverityLevel = severity,
                    Message = message
                };
                AddProperties(exceptionTelemetry.Properties, loggingEvent);
                _telemetryClient.TrackException(exceptionTelemetry);
            }
            else
            {
                var traceTelemetry = new TraceTelemetry(message, severity);
                AddProperties(traceTelemetry.Properties, loggingEvent);
                _telemetryClient.TrackTrace(traceTelemetry);
            }
        }

        protected override void OnClose()
        {
            _telemetryClient?.Flush();
            base.OnClose();
        }

        private static void AddProperties(System.Collections.Generic.IDictionary<string, string> properties, LoggingEvent loggingEvent)
        {
            properties["LoggerName"] = loggingEvent.LoggerName;
            properties["ThreadName"] = loggingEvent.ThreadName;
            properties["LoggingLevel"] = loggingEvent.Level?.Name;
        }

        private static SeverityLevel GetSeverity(Level level)
        {
            if (level == null || level < Level.Info)
                return SeverityLevel.Verbose;
            if (level < Level.Warn)
                return SeverityLevel.Information;
            if (level < Level.Error)
                return SeverityLevel.Warning;
            if (level < Level.Fatal)
                return SeverityLevel.Error;
            return SeverityLevel.Critical;
        }
    }
}
