using System;
using aqua.ProcessEngine.Ranorex;

namespace aqua.Dto.ProcessEngine.Ranorex
{
    [Serializable]
    public class RanorexProcessElementExecution : ProcessElementExecution
    {
        /// <summary>The Ranorex task the execution is part of (several elements can run as one task).</summary>
        public virtual RanorexTask Task { get; set; }
    }
}
