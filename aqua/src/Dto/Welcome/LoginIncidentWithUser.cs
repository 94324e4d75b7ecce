using System;
using aqua.Dto.RightsManagement;

namespace aqua.Dto.Welcome
{
    /// <summary>
    /// A recorded login problem (or remarkable login) together with the user concerned.
    /// </summary>
    [Serializable]
    public class LoginIncidentWithUser
    {
        public virtual int Id { get; set; }

        public virtual int? CustomerId { get; set; }

        public virtual User User { get; set; }

        public virtual DateTime OccurrenceDate { get; set; }

        public virtual bool LoginSuccessfull { get; set; }

        public virtual LoginIncidentReason ReasonCode { get; set; }

        /// <summary>
        /// Details of the reason (e.g. the license profiles of the session as JSON).
        /// </summary>
        public virtual string ReasonData { get; set; }

        public virtual string ClientId { get; set; }

        public virtual AquaClientType ClientType { get; set; }

        /// <summary>
        /// The login renewed an earlier session.
        /// </summary>
        public virtual bool Relogin { get; set; }
    }
}
