/*
 * A QTP element with attached script files. It asks for a QTP agent, and InitializeForExecution
 * forces NHibernate to load ScriptFiles so they are available for the run. ScriptName and
 * LocalSvnPath are stored alongside.
 */
using System;
using NHibernate;
using aqua.Dto.History.Elements;

namespace aqua.Dto.ProcessEngine.QTP
{
    [Serializable]
    public class QTPProcessElement : BaseProcessElementWithAttachedFiles
    {
        public virtual string ScriptName { get; set; }
        public virtual string LocalSvnPath { get; set; }

        public override AquaAgentJobTypes GetJobType()
        {
            return AquaAgentJobTypes.QTP;
        }

        public override void InitializeForExecution()
        {
            NHibernateUtil.Initialize(ScriptFiles);
        }
    }
}
