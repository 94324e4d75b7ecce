using System;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// A planned run of a test scenario by one of its schedules.
    /// </summary>
    [Serializable]
    public class ScheduledJob
    {
        public virtual TestScenarioSchedule Schedule { get; set; }

        public virtual int Id { get; set; }

        public virtual TestScenario TestScenario { get; set; }

        /// <summary>
        /// When the job becomes due; null for at once.
        /// </summary>
        public virtual DateTime? ValidFrom { get; set; }
    }
}
