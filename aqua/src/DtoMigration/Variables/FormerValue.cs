using System;

namespace aqua.DtoMigration.Variables
{
    /// <summary>
    /// The value of a variable in a value set of the former variable model.
    /// </summary>
    [Serializable]
    public class FormerValue
    {
        public virtual int Id { get; set; }

        public virtual FormerVariable Variable { get; set; }

        public virtual string Data { get; set; }
    }
}
