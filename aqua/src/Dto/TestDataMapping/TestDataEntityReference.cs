using System;

namespace aqua.Dto.TestDataMapping
{
    /// <summary>
    /// Refers to a stored test data (of another test case) by its id.
    /// </summary>
    [Serializable]
    public class TestDataEntityReference : aqua.Dto.TestData.TestData, IEntityReference
    {
        public TestDataEntityReference()
        {
        }

        public TestDataEntityReference(int _testDataId)
        {
            Id = _testDataId;
        }
    }
}
