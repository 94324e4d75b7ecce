using System;

namespace aqua.Dto.TestData
{
    /// <summary>
    /// Whether an execution is finalized.
    /// </summary>
    [Serializable]
    public class TestJobExecutionFinalizedInfo
    {
        public virtual int Id { get; set; }

        public virtual bool IsFinalized { get; set; }
    }
}
