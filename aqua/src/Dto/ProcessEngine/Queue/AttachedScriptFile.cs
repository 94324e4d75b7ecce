/*
 * A script file attached to an element: its name and raw bytes.
 */
using System;

namespace aqua.Dto.ProcessEngine.Queue
{
    [Serializable]
    public class AttachedScriptFile
    {
        public virtual int Id { get; set; }
        public virtual string FileName { get; set; }
        public virtual byte[] Data { get; set; }
    }
}
