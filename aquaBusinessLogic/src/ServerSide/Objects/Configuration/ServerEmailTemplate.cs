/*
 * Serializable holder for an email template's subject and body, with no logic of its own.
 */
using System;

namespace aqua.BusinessLogic.ServerSide.Objects.Configuration
{
    [Serializable]
    public class ServerEmailTemplate
    {
        #region Properties

        private string _Subject;
        private string _Body;

        public ServerEmailTemplate() { }

        public virtual string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }
        public virtual string Body
        {
            get { return _Body; }
            set { _Body = value; }
        }

        #endregion
    }
}
