using System;
using System.Collections.Generic;
using NHibernate;

namespace aqua.Dto.ProcessEngine
{
    [Serializable]
    public class ProcessElement
    {
        /// <summary>
        /// A piece of automation a test step or script runs. Historized blocks are frozen copies that
        /// executions and history refer to; the editable block gets a new revision guid on each save.
        /// </summary>
        public virtual int Id { get; set; }
        public virtual bool Historized { get; set; }
        public virtual string RevisionGuid { get; set; }
        /// <summary>A block run by one kind of agent (Ranorex, JMeter, shell, ...).</summary>
        public virtual string Description { get; set; }
        /// <summary>The simple building block this element belongs to.</summary>
        public virtual SimpleProcessBuildingBlock ParentBuildingBlock { get; set; }

        /// <summary>Whether consecutive steps with this block may be run in one go on one agent.</summary>
        public virtual bool SupportsGrouppedExecution
        {
            get { return false; }
        }

        /// <summary>Whether this block can run in one group with the given elements.</summary>
        public virtual bool CanExecuteTogetherWith(List<ProcessElement> _elements)
        {
            return false;
        }

        /// <summary>Loads what the execution needs (lazy collections); nothing for the base block.</summary>
        public virtual void InitializeForExecution()
        {
        }

        /// <summary>Loads everything of the block, e.g. attached files.</summary>
        public virtual void InitializeFully()
        {
            InitializeForExecution();
        }

        /// <summary>The kind of agent the element needs.</summary>
        public virtual AquaAgentJobTypes GetJobType()
        {
            return AquaAgentJobTypes.Unknown;
        }

        /// <summary>The agent job types an agent must support to run the element.</summary>
        public virtual IList<AquaAgentJobTypes> GetRequiredTypes()
        {
            return new List<AquaAgentJobTypes> { GetJobType() };
        }

        /// <summary>Elements that all agents of a pool must start together (load tests).</summary>
        public virtual bool RequiresSynchronizedPoolStart()
        {
            return false;
        }

        /// <summary>Called before the block is stored.</summary>
        public virtual void BeforeSave(ISession _session)
        {
            if (string.IsNullOrEmpty(RevisionGuid))
            {
                GenerateNewRevisionGuid();
            }
        }

        public virtual void GenerateNewRevisionGuid()
        {
            RevisionGuid = System.Guid.NewGuid().ToString();
        }

        /// <summary>An unsaved copy of this block for a copy or new version of its script or test step.</summary>
        public virtual object CreateTransientCopy()
        {
            var copy = (ProcessElement)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }

        /// <summary>A frozen, unsaved copy of this block for executions and history, with file rows of its own.</summary>
        public virtual object CreateHistorizedCopy(ISession _session)
        {
            InitializeForExecution();
            var copy = (ProcessElement)CreateTransientCopy();
            copy.Historized = true;
            return copy;
        }
    }
}
