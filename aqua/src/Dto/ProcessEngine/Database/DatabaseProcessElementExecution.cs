/*
 * Execution record for database elements; adds nothing to ProcessElementExecution.
 */
using System;

namespace aqua.Dto.ProcessEngine.Database
{
    [Serializable]
    public class DatabaseProcessElementExecution : ProcessElementExecution
    {

    }
}
