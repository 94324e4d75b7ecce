using System;
using System.Runtime.Remoting.Messaging;

namespace aqua.Dto.Security
{
    /// <summary>
    /// The session a remoting call runs in, kept in the call context ("aquaSessionData") for the
    /// duration of the call.
    /// </summary>
    [Serializable]
    public class LogicalCallContextData : ILogicalThreadAffinative
    {
        /// <summary>
        /// User id of the sessions of agents, which log in without a user.
        /// </summary>
        public const int AgentFakeUserId = -2;

        /// <summary>
        /// User id of the sessions of trusted clients, which log in without a user.
        /// </summary>
        public const int TrustedClientFakeUserId = -3;

        public LogicalCallContextData()
        {
        }

        public LogicalCallContextData(int _customerId, int _userId, string _sessionId, long _lastAction)
        {
            CustomerId = _customerId;
            UserId = _userId;
            SessionId = _sessionId;
            LastAction = _lastAction;
        }

        public virtual int CustomerId { get; set; }

        public virtual int UserId { get; set; }

        public virtual string SessionId { get; set; }

        /// <summary>
        /// Time of the last action of the session in ticks.
        /// </summary>
        public virtual long LastAction { get; set; }
    }
}
