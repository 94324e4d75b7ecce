using System;

namespace aqua.DtoMigration.Variables
{
    /// <summary>
    /// A variable of the former variable model (before test data).
    /// </summary>
    [Serializable]
    public class FormerVariable
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }
    }
}
