/*
 * Describes an attached script file by its id, name and size, without its content.
 */
using System;

namespace aqua.Dto.ProcessEngine
{
    [Serializable]
    public class AttachedScriptFileInfo
    {
        public virtual int Id { get; set; }
        public virtual string FileName { get; set; }
        public virtual long FileSize { get; set; }
    }
}
