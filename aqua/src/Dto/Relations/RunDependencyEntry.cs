using System;

namespace aqua.Dto.Relations
{
    /// <summary>
    /// An execution of the same run that another one waits for.
    /// </summary>
    [Serializable]
    public class RunDependencyEntry
    {
        /// <summary>
        /// IndexForRun of the execution waited for.
        /// </summary>
        public virtual int RunIndex { get; set; }

        /// <summary>
        /// Wait for a successful end, not just any end.
        /// </summary>
        public virtual bool OnSuccessOnly { get; set; }
    }
}
