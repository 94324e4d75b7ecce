// Small stand-in for the NSspi library (a wrapper of the Windows SSPI), written from this project's callers.
// Windows single sign-on is a sign-in service that can't be had here, so nothing in it ever authenticates anyone.
namespace NSspi
{
    /// <summary>
    /// Status codes of the SSPI calls (the values of the Windows SEC_E_* / SEC_I_* codes).
    /// </summary>
    public enum SecurityStatus : uint
    {
        /// <summary>The call completed and the context is formed.</summary>
        OK = 0x00000000,

        /// <summary>The exchange needs another round: the peer must answer the returned token.</summary>
        ContinueNeeded = 0x00090312,

        /// <summary>The requested function is not supported.</summary>
        Unsupported = 0x80090302,

        /// <summary>The logon was refused.</summary>
        LogonDenied = 0x8009030C,
    }
}
