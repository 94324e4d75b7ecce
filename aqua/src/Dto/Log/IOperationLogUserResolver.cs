using System;

namespace aqua.Dto.Log
{
    public interface IOperationLogUserResolver
    {
        /// <summary>The user the logged operation is done by; null if unknown.</summary>
        int? GetUserId();
    }
}
