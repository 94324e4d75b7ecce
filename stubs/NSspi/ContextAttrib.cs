// Small stand-in for the NSspi library (a wrapper of the Windows SSPI), written from this project's callers.
using System;

namespace NSspi.Contexts
{
    /// <summary>
    /// Requested attributes of a security context (the values of the Windows ASC_REQ_* flags).
    /// </summary>
    [Flags]
    public enum ContextAttrib : int
    {
        Zero = 0,
        Delegate = 0x00000001,
        MutualAuth = 0x00000002,
        ReplayDetect = 0x00000004,
        SequenceDetect = 0x00000008,
        Confidentiality = 0x00000010,
        Connection = 0x00000800,
        AcceptIdentify = 0x00080000,
    }
}
