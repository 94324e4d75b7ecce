/*
 * Execution record of a SoapUI element; adds nothing to ProcessElementExecution.
 */
using System;

namespace aqua.Dto.ProcessEngine.SoapUI
{
    [Serializable]
    public class SoapUIProcessElementExecution : ProcessElementExecution
    {

    }
}
