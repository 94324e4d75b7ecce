/*
 * Execution record of a Unix shell element; adds nothing to shell execution.
 */
using System;

namespace aqua.Dto.ProcessEngine.Shell
{
    [Serializable]
    public class UnixShellProcessElementExecution : ShellProcessElementExecution
    {

    }
}
