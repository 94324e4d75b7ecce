/*
 * Wraps a single process element and forwards its execution queries, initialization, save and copy
 * overrides to that element, with a fixed fallback when none is set: false, the Unknown job type,
 * an empty list or no action. Saving and copying also point the element's ParentBuildingBlock back
 * at the block that holds it, so the element refers to its current owner, including on new
 * transient or historized copies.
 */
using System;
using System.Collections.Generic;
using NHibernate;

namespace aqua.Dto.ProcessEngine
{
    [Serializable]
    public class SimpleProcessBuildingBlock : ProcessBuildingBlock
    {
        /// <summary>Wraps the one element a test step or script runs.</summary>
        public virtual ProcessElement ProcessElement { get; set; }

        /// <summary>Whether an element has been chosen.</summary>
        public virtual bool IsFilled()
        {
            return ProcessElement != null;
        }

        public override bool SupportsGrouppedExecution
        {
            get { return ProcessElement != null && ProcessElement.SupportsGrouppedExecution; }
        }

        public override bool CanExecuteTogetherWith(List<ProcessElement> _elements)
        {
            return ProcessElement != null && ProcessElement.CanExecuteTogetherWith(_elements);
        }

        public override void InitializeForExecution()
        {
            ProcessElement?.InitializeForExecution();
        }

        public override void InitializeFully()
        {
            ProcessElement?.InitializeFully();
        }

        public override AquaAgentJobTypes GetJobType()
        {
            return ProcessElement != null ? ProcessElement.GetJobType() : AquaAgentJobTypes.Unknown;
        }

        public override IList<AquaAgentJobTypes> GetRequiredTypes()
        {
            // A new empty list is created on each call when no element is set.
            return ProcessElement != null ? ProcessElement.GetRequiredTypes() : new List<AquaAgentJobTypes>();
        }

        public override bool RequiresSynchronizedPoolStart()
        {
            return ProcessElement != null && ProcessElement.RequiresSynchronizedPoolStart();
        }

        public override void BeforeSave(ISession _session)
        {
            // The base save runs first; then the element is pointed at this block before its own
            // BeforeSave, so the element's save sees its current parent.
            base.BeforeSave(_session);
            if (ProcessElement != null)
            {
                ProcessElement.ParentBuildingBlock = this;
                ProcessElement.BeforeSave(_session);
            }
        }

        /// <summary>The copy holds an unsaved copy of the element.</summary>
        public override object CreateTransientCopy()
        {
            var copy = (SimpleProcessBuildingBlock)base.CreateTransientCopy();
            if (ProcessElement != null)
            {
                copy.ProcessElement = (ProcessElement)ProcessElement.CreateTransientCopy();
                // Resets the parent so the copied element belongs to the new block rather than to
                // this one.
                copy.ProcessElement.ParentBuildingBlock = copy;
            }
            return copy;
        }

        /// <summary>The copy holds a historized copy of the element.</summary>
        public override object CreateHistorizedCopy(ISession _session)
        {
            var copy = (SimpleProcessBuildingBlock)base.CreateHistorizedCopy(_session);
            if (ProcessElement != null)
            {
                copy.ProcessElement = (ProcessElement)ProcessElement.CreateHistorizedCopy(_session);
                // As with the transient copy, the historized element is attached to the historized
                // block.
                copy.ProcessElement.ParentBuildingBlock = copy;
            }
            return copy;
        }
    }
}
