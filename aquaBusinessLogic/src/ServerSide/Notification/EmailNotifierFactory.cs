/*
 * Each call creates a new EmailNotifier with its own new MailKit SmtpClient and the shared config;
 * the notifier disposes that client in its Dispose.
 */
using MailKit.Net.Smtp;

namespace aqua.BusinessLogic.ServerSide.Notification
{
    internal class EmailNotifierFactory : INotifierFactory
    {
        private readonly EmailNotifierConfig _config;

        public EmailNotifierFactory(EmailNotifierConfig config)
        {
            _config = config;
        }

        #region INotifierFactory

        public INotifier CreateNotifier()
        {
            var smtpClient = new SmtpClient();
            return new EmailNotifier(_config, smtpClient);
        }

        #endregion
    }
}
