using System;

namespace aqua.Dto.ProcessEngine.JMeter
{
    [Serializable]
    public class JMeterDataFile
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual byte[] Data { get; set; }
    }
}
