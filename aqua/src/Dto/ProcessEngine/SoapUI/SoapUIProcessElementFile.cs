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

        /// <summary>An unsaved copy of this file, for a copy of its element.</summary>
        public virtual SoapUIProcessElementFile GetTransientCopy()
        {
            var copy = (SoapUIProcessElementFile)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }
    }
}
