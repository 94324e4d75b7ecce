/*
 * Names an item by its id together with its ObjectType. The parameterless constructor leaves both
 * at their defaults.
 */
using System;

namespace aqua.Dto
{
    /// <summary>
    /// Id and type of an item.
    /// </summary>
    [Serializable]
    public class IdTypeHolder
    {
        public IdTypeHolder()
        {
        }

        public IdTypeHolder(int _id, ObjectType _objectType)
        {
            Id = _id;
            ObjectType = _objectType;
        }

        public virtual int Id { get; set; }

        public virtual ObjectType ObjectType { get; set; }
    }
}
