using System;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// A run of a test scenario as the client has it: its id and when it was last modified.
    /// </summary>
    [Serializable]
    public class TestScenarioExecutionVersionHolder
    {
        public virtual int Id { get; set; }

        public virtual DateTime LastModified { get; set; }
    }
}
