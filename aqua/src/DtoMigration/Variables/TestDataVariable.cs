using System;

namespace aqua.DtoMigration.Variables
{
    /// <summary>
    /// A variable as the test data JSON lists it.
    /// </summary>
    [Serializable]
    public class TestDataVariable
    {
        public virtual string Name { get; set; }
    }
}
