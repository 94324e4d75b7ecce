/*
 * Base of all licenses: shared identity and validity window, plus the status checks that decide,
 * for a given time and grace period, whether a license is active, in grace, expired or not yet
 * started. Subclasses define how they merge into CustomerLicensesInfo and which other licenses
 * they may replace.
 */
namespace aqua.BusinessLogic.ServerSide.Objects.Licensing
{
  using System;
  using System.Runtime.Serialization;

  /// <summary>
  /// The known types let the data contract serializer handle both subclasses behind License
  /// references.
  /// </summary>
  [Serializable]
  [KnownType(typeof(AquaLicense))]
  [KnownType(typeof(AgentLicense))]
  [DataContract]
  public abstract class License
  {
    private string _Id;
    private string _UniqueId;
    private string _CustomerAccount;
    private DateTime _StartTime;
    private DateTime _ExpiryTime;
    private bool _CheckOnline;
    private DateTime _CreatedTime;
    private int _LicenseSetNumber;

    public abstract void Apply(CustomerLicensesInfo _customerLicensesInfo);
    public abstract bool CanReplace(License otherLicense);

    [DataMember]
    public string Id { get => _Id; set => _Id = value; }
    [DataMember]
    public string UniqueId { get => _UniqueId; set => _UniqueId = value; }
    [DataMember]
    public string CustomerAccount { get => _CustomerAccount; set => _CustomerAccount = value; }
    [DataMember]
    public DateTime StartTime { get => _StartTime; set => _StartTime = value; }
    [DataMember]
    public DateTime ExpiryTime { get => _ExpiryTime; set => _ExpiryTime = value; }
    [DataMember]
    public bool CheckOnline { get => _CheckOnline; set => _CheckOnline = value; }
    [DataMember]
    public DateTime CreatedTime { get => _CreatedTime; set => _CreatedTime = value; }
    [DataMember]
    public int LicenseSetNumber { get => _LicenseSetNumber; set => _LicenseSetNumber = value; }

    public virtual string SafeGetUniqueId()
    {
      if (UniqueId != null)
      {
        return UniqueId;
      }
      else
      {
        // Fallback when UniqueId is null: Id "A7" with CreatedTime ticks 100 gives "A7-100".
        return Id + "-" + CreatedTime.Ticks.ToString();
      }
    }

    public virtual bool IsActive(DateTime now, int gracePeriodDays)
    {
      // Both bounds are inclusive, and the grace period counts as active.
      return (now >= StartTime) && (now <= ExpiryTime.AddDays(gracePeriodDays));
    }

    public virtual bool IsInGracePeriod(DateTime now, int gracePeriodDays)
    {
      return (now >= ExpiryTime) && (now <= ExpiryTime.AddDays(gracePeriodDays));
    }

    /// <summary>
    /// Expired only strictly after the grace period ends.
    /// </summary>
    public virtual bool IsExpired(DateTime now, int gracePeriodDays)
    {
      return (now > ExpiryTime.AddDays(gracePeriodDays));
    }

    public virtual bool IsNotYetActive(DateTime now)
    {
      return (now < StartTime);
    }

    /// <summary>
    /// Branches are tested in order and the first that holds decides the result. In day offsets
    /// with start 10, expiry 20 and grace 5: now 5 returns start 10, now 12 returns expiry 20, and
    /// now 30 returns MaxValue, meaning no further change.
    /// </summary>
    public virtual DateTime GetNextStatusChangeTime(DateTime now, int gracePeriodDays)
    {
      if (this.IsActive(now, gracePeriodDays))
      {
        return ExpiryTime;
      }
      else if (this.IsInGracePeriod(now, gracePeriodDays))
      {
        return ExpiryTime.AddDays(gracePeriodDays);
      }
      else if (this.IsNotYetActive(now))
      {
        return StartTime;
      }
      else
      {
        return DateTime.MaxValue;
      }
    }
  }
}
