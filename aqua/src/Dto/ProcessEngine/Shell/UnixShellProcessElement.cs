/*
 * A shell element whose agent job type is UnixShell; everything else is inherited.
 */
using System;

namespace aqua.Dto.ProcessEngine.Shell
{
    [Serializable]
    public class UnixShellProcessElement : ShellProcessElement
    {
        public override AquaAgentJobTypes GetJobType()
        {
            return AquaAgentJobTypes.UnixShell;
        }
    }
}
