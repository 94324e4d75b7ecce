using System;

namespace aqua.Dto.ProcessEngine
{
    /// <summary>A process element that wraps the elements a test step or script runs.</summary>
    [Serializable]
    public class ProcessBuildingBlock : ProcessElement
    {
    }
}
