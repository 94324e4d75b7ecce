using System;

namespace aqua.Dto.TestDataMapping
{
    /// <summary>
    /// Id and version of a test data.
    /// </summary>
    [Serializable]
    public class TestDataVersion
    {
        public TestDataVersion()
        {
        }

        public TestDataVersion(int _id, int _version)
        {
            Id = _id;
            Version = _version;
        }

        public virtual int Id { get; set; }

        public virtual int Version { get; set; }
    }
}
