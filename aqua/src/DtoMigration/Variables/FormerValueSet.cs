using System;
using System.Collections.Generic;

namespace aqua.DtoMigration.Variables
{
    /// <summary>
    /// A named set of variable values of the former variable model.
    /// </summary>
    [Serializable]
    public class FormerValueSet
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        /// <summary>
        /// Identifies the value set; test jobs refer to it.
        /// </summary>
        public virtual string Guid { get; set; }

        public virtual IList<FormerValue> Values { get; set; } = new List<FormerValue>();
    }
}
