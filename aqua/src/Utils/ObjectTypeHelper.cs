using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.Dto.ProcessEngine;
using aqua.Dto.Requirements;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;

namespace aqua.Utils
{
    /// <summary>
    /// Maps the <see cref="ObjectType"/> of the item kinds to their DTO classes and back.
    /// </summary>
    public static class ObjectTypeHelper
    {
        private static readonly Dictionary<ObjectType, Type> _TypeByObjectType = new Dictionary<ObjectType, Type>
        {
            { ObjectType.Requirement, typeof(Requirement) },
            { ObjectType.TestCase, typeof(TestCase) },
            { ObjectType.TestScenario, typeof(TestScenario) },
            { ObjectType.Defect, typeof(Defect) },
            { ObjectType.Script, typeof(Script) },
            { ObjectType.ProjectPlan, typeof(aqua.Dto.ProjectPlan.ProjectPlan) },
            { ObjectType.TestJobExecution, typeof(TestJobExecution) }
        };

        /// <summary>
        /// The item kinds that are regular base objects (have templates, fields, folders).
        /// </summary>
        private static readonly ObjectType[] _RegularObjectTypes =
        {
            ObjectType.Requirement, ObjectType.TestCase, ObjectType.TestScenario, ObjectType.Defect, ObjectType.Script
        };

        public static ObjectType[] GetRegularObjectTypes()
        {
            return (ObjectType[])_RegularObjectTypes.Clone();
        }

        /// <summary>
        /// The DTO class of the object type.
        /// </summary>
        /// <exception cref="ArgumentException">for object types without a DTO class</exception>
        public static Type GetTypeForObjectType(ObjectType _objectType)
        {
            Type type;
            if (!_TypeByObjectType.TryGetValue(_objectType, out type))
                throw new ArgumentException("No item class for object type " + _objectType);
            return type;
        }

        /// <summary>
        /// The object type of a DTO class or of a subclass of it (e.g. a lazy-load proxy).
        /// </summary>
        /// <exception cref="ArgumentException">if the class is no item class</exception>
        public static ObjectType GetObjectTypeForType(Type _type)
        {
            for (Type t = _type; t != null; t = t.BaseType)
            {
                foreach (KeyValuePair<ObjectType, Type> entry in _TypeByObjectType)
                {
                    if (entry.Value == t)
                        return entry.Key;
                }
            }
            throw new ArgumentException("No object type for class " + _type);
        }
    }
}
