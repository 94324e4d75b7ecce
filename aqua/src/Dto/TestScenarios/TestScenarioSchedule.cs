/*
 * Pure data for one scheduled run of a test scenario. The class checks nothing itself, so the
 * start time, the agent and the two flags are kept exactly as they are set.
 */
using System;
using aqua.Dto;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// When and with which agent a test scenario runs automatically.
    /// </summary>
    [Serializable]
    public class TestScenarioSchedule
    {
        public virtual DateTime StartTime { get; set; }

        public virtual TestScenario TestScenario { get; set; }

        public virtual User Creator { get; set; }

        public virtual User LastEditor { get; set; }

        public virtual bool DoNotExecuteIfInQueue { get; set; }

        public virtual int Id { get; set; }

        public virtual bool SequentialExecution { get; set; }

        /// <summary>
        /// The agent is held as a plain name, not as a reference, so nothing here checks that such
        /// an agent exists.
        /// </summary>
        public virtual string AgentName { get; set; }

        public virtual string Name { get; set; }
    }
}
