using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NHibernate;

namespace aqua.Dto.ProcessEngine.Ranorex
{
    [Serializable]
    public class RanorexProcessElement : ProcessElement
    {
        public virtual IList<RanorexScriptFile> Scripts { get; set; } = new List<RanorexScriptFile>();

        public override AquaAgentJobTypes GetJobType()
        {
            return AquaAgentJobTypes.Ranorex;
        }

        public override void InitializeForExecution()
        {
            NHibernateUtil.Initialize(Scripts);
        }

        /// <summary>The copy holds unsaved copies of the files.</summary>
        public override object CreateTransientCopy()
        {
            var copy = (RanorexProcessElement)base.CreateTransientCopy();
            copy.Scripts = Scripts?.Select(file => file.GetTransientCopy()).ToList();
            return copy;
        }

        /// <summary>Consecutive Ranorex steps run as one Ranorex task on one agent.</summary>
        public override bool SupportsGrouppedExecution
        {
            get { return true; }
        }

        /// <summary>True if all elements (or the elements their simple building blocks hold) are Ranorex elements.</summary>
        public override bool CanExecuteTogetherWith(List<ProcessElement> _elements)
        {
            return _elements != null && _elements.All(e => (e is SimpleProcessBuildingBlock spbb ? spbb.ProcessElement : e) is RanorexProcessElement);
        }

        /// <summary>Directory (relative to the project) the element's files are written to.</summary>
        public virtual string GetScriptDir()
        {
            return "ProcessElement" + Id;
        }

        /// <summary>The script file for a path, either relative to the script directory or starting with it; null if there is none.</summary>
        public virtual RanorexScriptFile GetRanorexScriptFile(string _path)
        {
            string relative = ToRelativePath(_path);
            return Scripts?.FirstOrDefault(s => string.Equals(s.GetRelativePath(), relative, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Adds a file the project now contains; marks an existing one as used. _newFile is set when a file was added.</summary>
        public virtual void AddFileIfNotPresent(string _path, RanorexFileType _fileType, ref bool _newFile)
        {
            var file = GetRanorexScriptFile(_path);
            if (file == null)
            {
                file = new RanorexScriptFile { FileName = ToRelativePath(_path) };
                Scripts.Add(file);
                _newFile = true;
            }
            file.FileType = _fileType;
            file.IsUsedInProject = true;
        }

        private string ToRelativePath(string _path)
        {
            if (_path == null) return null;
            string path = _path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            string prefix = GetScriptDir() + Path.DirectorySeparatorChar;
            return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? path.Substring(prefix.Length) : path;
        }
    }
}
