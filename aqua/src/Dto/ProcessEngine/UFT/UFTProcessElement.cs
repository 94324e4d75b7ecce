/*
 * A UFT element with attached script files, a script name and a LocalSvnPath; its job type is UFT.
 */
using System;
using NHibernate;
using aqua.Dto.History.Elements;

namespace aqua.Dto.ProcessEngine.UFT
{
    [Serializable]
    public class UFTProcessElement : BaseProcessElementWithAttachedFiles
    {
        public virtual string ScriptName { get; set; }
        public virtual string LocalSvnPath { get; set; }

        public override AquaAgentJobTypes GetJobType()
        {
            return AquaAgentJobTypes.UFT;
        }

        public override void InitializeForExecution()
        {
            // Forces the lazy ScriptFiles collection to load before execution.
            NHibernateUtil.Initialize(ScriptFiles);
        }
    }
}
