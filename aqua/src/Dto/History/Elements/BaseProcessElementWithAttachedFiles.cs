using System;
using System.Collections.Generic;
using aqua.Dto.ProcessEngine;

namespace aqua.Dto.History.Elements
{
    /// <summary>
    /// A process element that carries script files; their additions and removals go into the history.
    /// </summary>
    [Serializable]
    public class BaseProcessElementWithAttachedFiles : ProcessElement
    {
        public virtual IList<AttachedScriptFileInfo> ScriptFiles { get; set; } = new List<AttachedScriptFileInfo>();
    }
}
