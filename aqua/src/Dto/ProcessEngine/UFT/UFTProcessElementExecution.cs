/*
 * Execution record of a UFT element; adds nothing to ProcessElementExecution.
 */
using System;

namespace aqua.Dto.ProcessEngine.UFT
{
    [Serializable]
    public class UFTProcessElementExecution : ProcessElementExecution
    {

    }
}
