using System;

namespace aqua.Dto.ProcessEngine.SoapUI
{
    [Serializable]
    public class SoapUIProcessElementFile
    {
        public virtual int Id { get; set; }
        public virtual string FileName { get; set; }
        public virtual bool IsMainFile { get; set; }
        public virtual byte[] Content { get; set; }
    }
}
