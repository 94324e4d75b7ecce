using System;

namespace aqua.Dto.TestData
{
    /// <summary>
    /// A named set of values of the variables of a test data; jobs refer to it by its guid.
    /// </summary>
    [Serializable]
    public class TestDataValueSet
    {
        public virtual string Name { get; set; }

        public virtual string Guid { get; set; }
    }
}
