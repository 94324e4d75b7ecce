/*
 * A shell element whose agent job type is PowerShell; script content, profile and file loading
 * come from ShellProcessElement.
 */
using System;

namespace aqua.Dto.ProcessEngine.Shell
{
    [Serializable]
    public class PowerShellProcessElement : ShellProcessElement
    {
        public override AquaAgentJobTypes GetJobType()
        {
            return AquaAgentJobTypes.PowerShell;
        }
    }
}
