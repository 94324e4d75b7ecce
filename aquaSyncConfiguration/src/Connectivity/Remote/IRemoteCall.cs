/*
 * Declares a status contract for remote calls, combinable call options and the outcome states of a
 * call.
 */
using System;
namespace aquaSyncConfiguration.Connectivity.Remote
{
    public interface IRemoteCall
    {
        bool IsFinished();
        bool IsSuccessful();
    }
    /// <summary>
    /// Each value is a distinct bit, so options can be combined with bitwise OR.
    /// </summary>
    [Flags]
    public enum RemoteCallParameters
    {
        None = 0x0,
        IgnorePermissionErrors = 0x1,
        IgnoreExceptions = 0x2,
        NoRetries = 0x4,
        PropagateStaleObjectStateException = 0x8
    }
    public enum CallExecutionStatus
    {
        Success,
        Aborted,
        Error
    }
}
