namespace aqua.BusinessLogic.ServerSide.Objects.Security
{
  using System;
  using aqua.Dto;
  using aqua.Dto.RightsManagement;

  /// <summary>
  /// One recorded login event: a failed login (with its reason) or a successful login that
  /// lacked a licensed component. User and customer are empty when they could not be determined.
  /// </summary>
  [Serializable]
  public class LoginIncident
  {
    public virtual int Id { get; set; }

    public virtual int? CustomerId { get; set; }

    public virtual int? UserId { get; set; }

    public virtual DateTime OccurrenceDate { get; set; }

    public virtual bool LoginSuccessfull { get; set; }

    public virtual LoginIncidentReason ReasonCode { get; set; }

    /// <summary>
    /// Details of the reason, e.g. the licence utilization as JSON.
    /// </summary>
    public virtual string ReasonData { get; set; }

    public virtual string ClientId { get; set; }

    public virtual AquaClientType ClientType { get; set; }

    public virtual bool Relogin { get; set; }
  }
}
