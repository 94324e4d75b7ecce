using System;
using NHibernate;
using aqua.Dto.History.Elements;

namespace aqua.Dto.ProcessEngine.Shell
{
    [Serializable]
    public class ShellProcessElement : BaseProcessElementWithAttachedFiles
    {
        /// <summary>A shell script run by an agent.</summary>
        public virtual string ScriptContent { get; set; }
        /// <summary>Key of the shell automation profile, if any.</summary>
        public virtual string Profile { get; set; }

        public override void InitializeForExecution()
        {
            NHibernateUtil.Initialize(ScriptFiles);
        }
    }
}
