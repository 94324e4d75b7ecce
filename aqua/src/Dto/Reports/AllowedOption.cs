using System;

namespace aqua.Dto.Reports
{
    [Serializable]
    public enum AllowedOption
    {
        /// <summary>Whether a report option may be used by the report user.</summary>
        NotAllowed,
        Allowed,
        Mandatory,
    }
}
