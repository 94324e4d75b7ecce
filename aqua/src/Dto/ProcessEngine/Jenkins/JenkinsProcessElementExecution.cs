/*
 * Execution record for Jenkins elements; reuses the shell execution data unchanged.
 */
using System;
using aqua.Dto.ProcessEngine.Shell;

namespace aqua.Dto.ProcessEngine.Jenkins
{
    [Serializable]
    public class JenkinsProcessElementExecution : ShellProcessElementExecution
    {

    }
}
