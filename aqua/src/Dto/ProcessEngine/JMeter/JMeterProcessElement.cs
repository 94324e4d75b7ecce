using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;

namespace aqua.Dto.ProcessEngine.JMeter
{
    [Serializable]
    public class JMeterProcessElement : ProcessElement
    {
        /// <summary>A JMeter load test; all agents of a pool start it together.</summary>
        public virtual JMeterDataFile JMXFile { get; set; }
        public virtual string JMXFileName
        {
            get { return JMXFile?.Name; }
        }
        public virtual IList<JMeterDataFile> DataFiles { get; set; } = new List<JMeterDataFile>();
        /// <summary>Seconds over which samples are aggregated; null for the default.</summary>
        public virtual int? AggregationPeriod { get; set; }
        public virtual int? NumberOfInstances { get; set; }

        public override AquaAgentJobTypes GetJobType()
        {
            return AquaAgentJobTypes.JMeter;
        }

        public override bool RequiresSynchronizedPoolStart()
        {
            return true;
        }

        public override void InitializeForExecution()
        {
            NHibernateUtil.Initialize(JMXFile);
            NHibernateUtil.Initialize(DataFiles);
        }

        /// <summary>The copy holds unsaved copies of the files.</summary>
        public override object CreateTransientCopy()
        {
            var copy = (JMeterProcessElement)base.CreateTransientCopy();
            copy.JMXFile = JMXFile?.GetTransientCopy();
            copy.DataFiles = DataFiles?.Select(file => file.GetTransientCopy()).ToList();
            return copy;
        }
    }
}
