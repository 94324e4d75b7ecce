/*
 * Sends notification emails over SMTP with MailKit, and builds its SMTP settings from application
 * settings. ConfigureFromAppSettings turns string settings into an EmailNotifierConfig, using
 * defaults for anything missing or unparseable. EmailNotifier uses that config and an injected
 * ISmtpClient: Connect opens and optionally authenticates the session, Notify sends one HTML
 * message per notification, and Disconnect or Dispose end it. Notify reports success as a bool
 * instead of throwing, so one connection can serve many notifications.
 */
using System;
using System.Collections.Specialized;
using aqua.Dto.Notification;
using log4net;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace aqua.BusinessLogic.ServerSide.Notification
{
    internal sealed class EmailNotifier : INotifier, IDisposable
    {
        private readonly EmailNotifierConfig _config;
        private readonly ISmtpClient _smtpClient;

        /// <summary>
        /// Display name for account and password mails only; every other notification type is sent
        /// with no display name.
        /// </summary>
        private const string _fromName = "aqua Team";

        private static ILog _Log = LogManager.GetLogger(typeof(EmailNotifier));

        /// <summary>
        /// The configured timeout is applied to the client at once, so it governs the later Connect
        /// and Send calls. MailKit reads it in milliseconds, so the default 60000 is one minute.
        /// </summary>
        public EmailNotifier(EmailNotifierConfig config, ISmtpClient smtpClient)
        {
            _config = config;

            _smtpClient = smtpClient;
            _smtpClient.Timeout = config.Timeout;
        }

        public void Connect()
        {
            _smtpClient.Connect(_config.HostName, _config.Port, _config.SecureSocketOptions);
            // An empty or missing user name means an unauthenticated session.
            if (!string.IsNullOrEmpty(_config.Username))
            {
                _smtpClient.Authenticate(_config.Username, _config.Password);
            }
        }

        public bool Notify(Dto.Notification.Notification notification)
        {
            // A recipient without an address returns true, like a sent mail, so it is reported as
            // success rather than failure.
            if (string.IsNullOrEmpty(notification.Recipient.Email))
            {
                return true; //no mail address = no mail.
            }

            try
            {
                var msg = new MimeMessage();
                msg.From.Add(GetSenderAddress(notification.NotificationType));
                msg.To.Add(new MailboxAddress(null, notification.Recipient.Email));
                msg.Subject = notification.Subject;

                var bodyBuilder = new BodyBuilder();
                // The body is always HTML; no plain-text alternative is built.
                bodyBuilder.HtmlBody = notification.Body;
                msg.Body = bodyBuilder.ToMessageBody();

                _smtpClient.Send(msg);

                _Log.DebugFormat("Notification has been sent to {0} (username: {1}) in retry {2}. Subject: {3}",
                    notification.Recipient.Email, notification.Recipient.UserName, notification.RetryCount, notification.Subject);
                return true;
            }
            catch (Exception e)
            {
                // Any send failure lands here, including Send on a client that was never
                // connected. It is logged as a warning with the retry count and becomes a false
                // result instead of an exception.
                _Log.Warn($"Could not send notification to {notification.Recipient.Email} (username: {notification.Recipient.UserName})" +
                    $" in retry: {notification.RetryCount}", e);
            }

            return false;
        }

        /// <summary>
        /// NewAccount and NewPassword use their own From address and the other types use the
        /// notifications address. Each falls back to FromAddress only when the specific address is
        /// null, so an empty string is kept. Example: NewPassword with FromAddressNewPassword null
        /// sends from FromAddress under the name aqua Team.
        /// </summary>
        private MailboxAddress GetSenderAddress(NotificationType notificationType)
        {
            string senderName = notificationType == NotificationType.NewAccount
                || notificationType == NotificationType.NewPassword
                ? _fromName
                : null;
            string fromAddress = notificationType == NotificationType.NewAccount
                ? _config.FromAddressNewAccount ?? _config.FromAddress
                : notificationType == NotificationType.NewPassword
                    ? _config.FromAddressNewPassword ?? _config.FromAddress
                    : _config.FromAddressNotifications ?? _config.FromAddress;
            return new MailboxAddress(senderName, fromAddress);
        }

        public void Dispose()
        {
            _smtpClient?.Dispose();
        }

        #region INotifier

        /// <summary>
        /// Disconnect(true) sends QUIT before closing; it does not dispose the client.
        /// </summary>
        public void Disconnect()
        {
            _smtpClient.Disconnect(true);
        }

        #endregion
    }

    /// <summary>
    /// When the config is built directly, BatchSize stays 0, whereas ConfigureFromAppSettings
    /// defaults it to 100.
    /// </summary>
    internal class EmailNotifierConfig
    {
        private const int _defaultBatchSize = 100;
        private const int _defaultPort = 25;
        private const int _defaultTimeout = 60000;

        public string HostName { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public int Port { get; set; } = _defaultPort;

        public SecureSocketOptions SecureSocketOptions { get; set; }

        public string FromAddress { get; set; }

        public string FromAddressNewAccount { get; set; }

        public string FromAddressNewPassword { get; set; }

        public string FromAddressNotifications { get; set; }

        public int Timeout { get; set; } = _defaultTimeout;

        public int BatchSize { get; set; }

        /// <summary>
        /// A blank or missing host name marks email notification as switched off.
        /// </summary>
        public bool IsActive => !string.IsNullOrEmpty(HostName);

        /// <summary>
        /// A key missing from the collection reads as null. Numbers that are missing or fail
        /// int.TryParse fall back to the defaults; for example, port "587" gives 587 and "" gives
        /// 25.
        /// </summary>
        public static EmailNotifierConfig ConfigureFromAppSettings(NameValueCollection appSettings)
        {
            if (!int.TryParse(appSettings["NotificationEmailBatchSize"], out int batchSize))
            {
                batchSize = _defaultBatchSize;
            }

            if (!int.TryParse(appSettings["NotificationEmailSmtpPort"], out int port))
            {
                port = _defaultPort;
            }

            if (!int.TryParse(appSettings["NotificationEmailTimeout"], out int timeout))
            {
                timeout = _defaultTimeout;
            }

            // No SSL flag gives None, SSL alone gives StartTls, and SSL with DisableStartTLS gives
            // SslOnConnect. DisableStartTLS has no effect unless SSL is enabled.
            SecureSocketOptions secureSocketOptions = SecureSocketOptions.None;
            if (bool.TryParse(appSettings["NotificationEmailSmtpEnableSSL"], out bool enableSSL) && enableSSL)
            {
                secureSocketOptions = SecureSocketOptions.StartTls;

                if (bool.TryParse(appSettings["NotificationEmailSmtpDisableStartTLS"], out bool disableStartTLS) && disableStartTLS)
                {
                    secureSocketOptions = SecureSocketOptions.SslOnConnect;
                }
            }

            return new EmailNotifierConfig
            {
                BatchSize = batchSize,
                FromAddress = appSettings["NotificationEmailFrom"],
                FromAddressNewAccount = appSettings["NotificationEmailFromNewAccount"],
                FromAddressNewPassword = appSettings["NotificationEmailFromNewPassword"],
                FromAddressNotifications = appSettings["NotificationEmailFromNotifications"],
                HostName = appSettings["NotificationEmailSmtpHost"],
                Password = appSettings["NotificationEmailSmtpPassword"],
                Port = port,
                SecureSocketOptions = secureSocketOptions,
                Timeout = timeout,
                Username = appSettings["NotificationEmailSmtpUserName"]
            };
        }
    }
}
