/*
 * A shell element that reports Jenkins as its job type, so only agents supporting Jenkins qualify.
 */
using System;
using aqua.Dto.ProcessEngine.Shell;

namespace aqua.Dto.ProcessEngine.Jenkins
{
    [Serializable]
    public class JenkinsProcessElement : ShellProcessElement
    {
        public override AquaAgentJobTypes GetJobType()
        {
            return AquaAgentJobTypes.Jenkins;
        }
    }
}
