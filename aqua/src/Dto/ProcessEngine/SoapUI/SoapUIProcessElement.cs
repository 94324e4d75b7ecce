/*
 * A SoapUI element holding a list of files, one of which is flagged as the project file SoapUI
 * starts with; its agent job type is SoapUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;

namespace aqua.Dto.ProcessEngine.SoapUI
{
    [Serializable]
    public class SoapUIProcessElement : ProcessElement
    {
        public virtual IList<SoapUIProcessElementFile> Files { get; set; } = new List<SoapUIProcessElementFile>();

        /// <summary>The project file SoapUI is started with.</summary>
        public virtual SoapUIProcessElementFile MainFile
        {
            // If several files are flagged, the first one wins; null if none is flagged or Files
            // is null.
            get { return Files?.FirstOrDefault(f => f.IsMainFile); }
        }

        public virtual string SoapUIFileName
        {
            get { return MainFile?.FileName; }
        }

        public override AquaAgentJobTypes GetJobType()
        {
            return AquaAgentJobTypes.SoapUI;
        }

        public override void InitializeForExecution()
        {
            // Forces the lazy Files collection to load before execution.
            NHibernateUtil.Initialize(Files);
        }

        /// <summary>The copy holds unsaved copies of the files.</summary>
        public override object CreateTransientCopy()
        {
            var copy = (SoapUIProcessElement)base.CreateTransientCopy();
            // Each file copy gets Id 0, so the copied element's files are unsaved; a null list
            // stays null.
            copy.Files = Files?.Select(file => file.GetTransientCopy()).ToList();
            return copy;
        }
    }
}
