using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using aqua.Dto.Tree;

namespace aqua.Dto.ProcessEngine.Ranorex
{
    [Serializable]
    public class RanorexScriptFile
    {
        /// <summary>A file of a Ranorex process element, path relative to the element's script directory.</summary>
        public virtual int Id { get; set; }
        public virtual string FileName { get; set; }
        public virtual RanorexFileType FileType { get; set; }
        public virtual bool IsUsedInProject { get; set; }
        /// <summary>Project item options as in the .csproj (e.g. DependentUpon, Link).</summary>
        public virtual IDictionary<string, string> CompilationOptions { get; set; } = new Dictionary<string, string>();
        /// <summary>Assembly reference name if the file is a referenced assembly.</summary>
        public virtual string Reference { get; set; }
        public virtual byte[] Content { get; set; }

        public virtual string Name
        {
            get { return FileName == null ? null : Path.GetFileName(GetRelativePath()); }
        }

        /// <summary>A linked project item (with a Link option).</summary>
        public virtual bool IsLink
        {
            get { return CompilationOptions != null && CompilationOptions.ContainsKey("Link"); }
        }

        public virtual string ContentAsString
        {
            get { return Content == null ? null : Encoding.UTF8.GetString(Content); }
        }

        /// <summary>The file name with the separators of this system.</summary>
        public virtual string GetRelativePath()
        {
            return FileName?.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>An unsaved copy of this file, for a copy of its element.</summary>
        public virtual RanorexScriptFile GetTransientCopy()
        {
            var copy = (RanorexScriptFile)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }
    }
}
