/*
 * Execution record for QTP elements; adds no fields.
 */
using System;

namespace aqua.Dto.ProcessEngine.QTP
{
    [Serializable]
    public class QTPProcessElementExecution : ProcessElementExecution
    {

    }
}
