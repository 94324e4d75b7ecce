/*
 * A task prevents another from starting only when the other is also a ProjectAwareLongRunningTask
 * with an equal ProjectId.
 */
using aqua.LongRunningTask;
using aqua.DataAccess;
using aqua.DataAccess.Caching;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
    public abstract class ProjectAwareLongRunningTask : LongRunningTask
    {
        private int ProjectId { get; }

        public bool PreventsFromStarting(LongRunningTask otherTask)
        {
            return otherTask is ProjectAwareLongRunningTask
                && (otherTask as ProjectAwareLongRunningTask).ProjectId == ProjectId;
        }
    }    
}
