using System;

namespace aqua.Dto.ProcessEngine.JMeter
{
    [Serializable]
    public class JMeterDataFile
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual byte[] Data { get; set; }

        /// <summary>An unsaved copy of this file, for a copy of its element.</summary>
        public virtual JMeterDataFile GetTransientCopy()
        {
            var copy = (JMeterDataFile)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }
    }
}
