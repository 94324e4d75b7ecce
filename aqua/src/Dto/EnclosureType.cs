using System;

namespace aqua.Dto
{
    /// <summary>
    /// Kind of an enclosure of a defect; the enclosure rows keep its number (0 = not set).
    /// </summary>
    [Serializable]
    public enum EnclosureType
    {
        Note = 1,
        Description = 2,
        ReplicationProcedure = 3,
        Resolution = 4,
    }
}
