/*
 * Stores one named value an execution produced. The value is kept as text in AttrValue and its
 * type name in AttrType. The row is keyed to the element, step and job executions it came from and
 * stamped with DateModified.
 */
using System;

namespace aqua.Dto.ProcessEngine.Database
{
    [Serializable]
    public class ExecutionDataAttribute
    {
        /// <summary>A named value an execution produced (stored per process element execution).</summary>
        public virtual int Id { get; set; }
        public virtual int ProcessElementExecutionId { get; set; }
        public virtual int TestStepExecutionId { get; set; }
        public virtual int TestJobExecutionId { get; set; }
        public virtual string AttrName { get; set; }
        public virtual string AttrType { get; set; }
        public virtual string AttrValue { get; set; }
        public virtual DateTime DateModified { get; set; }
    }
}
