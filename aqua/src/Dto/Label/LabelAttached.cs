/*
 * Id and name of a label as attached to an item.
 */
using System;

namespace aqua.Dto.Label
{
    [Serializable]
    public class LabelAttached
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
    }
}
