/*
 * Kind of execution request: start a run or abort one.
 */
using System;

namespace aqua.Dto.ProcessEngine.Database
{
    [Serializable]
    public enum ExecutionRequestType
    {
        Execute,
        Abort,
    }
}
