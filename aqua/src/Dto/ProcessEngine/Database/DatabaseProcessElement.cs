/*
 * A process element that runs Query over Connection, with Database as its agent job type.
 */
using System;

namespace aqua.Dto.ProcessEngine.Database
{
    [Serializable]
    public class DatabaseProcessElement : ProcessElement
    {
        public virtual string Query { get; set; }
        public virtual DatabaseConnection Connection { get; set; }

        public override AquaAgentJobTypes GetJobType()
        {
            return AquaAgentJobTypes.Database;
        }
    }
}
