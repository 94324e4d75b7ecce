using System;

namespace aqua.Dto
{
    /// <summary>
    /// Kind of automation an agent runs. Lists of them are stored as comma-separated names.
    /// </summary>
    [Serializable]
    public enum AquaAgentJobTypes
    {
        notSet = 0,
        _NONE = 1,
        Unknown = 2,
        LoadTest = 3,
        Database = 4,
        JMeter = 5,
        QTP = 6,
        UFT = 7,
        Ranorex = 8,
        PowerShell = 9,
        UnixShell = 10,
        SoapUI = 11,
        Jenkins = 12,
    }
}
