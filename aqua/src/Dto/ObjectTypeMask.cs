using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto
{
    /// <summary>
    /// A set of item types, one bit per type (e.g. the item types a label or a view applies to).
    /// </summary>
    [Serializable]
    [Flags]
    public enum ObjectTypeMask
    {
        None = 0,
        TestCase = 1,
        Defect = 2,
        Requirement = 4,
        TestScenario = 8,
        Script = 16,
        ProjectPlan = 32,
        TestJob = 64,
    }

    /// <summary>
    /// Conversions between <see cref="ObjectType"/> and <see cref="ObjectTypeMask"/>.
    /// </summary>
    public static class ObjectTypeMaskExtensions
    {
        private static readonly Dictionary<ObjectType, ObjectTypeMask> _Masks = new Dictionary<ObjectType, ObjectTypeMask>
        {
            { ObjectType.TestCase, ObjectTypeMask.TestCase },
            { ObjectType.Defect, ObjectTypeMask.Defect },
            { ObjectType.Requirement, ObjectTypeMask.Requirement },
            { ObjectType.TestScenario, ObjectTypeMask.TestScenario },
            { ObjectType.Script, ObjectTypeMask.Script },
            { ObjectType.ProjectPlan, ObjectTypeMask.ProjectPlan },
        };

        /// <summary>
        /// The bit of an item type; types without a bit give <see cref="ObjectTypeMask.None"/>.
        /// </summary>
        public static ObjectTypeMask ObjectTypeToObjectTypeMask(this ObjectType _objectType)
        {
            ObjectTypeMask mask;
            return _Masks.TryGetValue(_objectType, out mask) ? mask : ObjectTypeMask.None;
        }

        /// <summary>
        /// The item types whose bit is set in the mask, in the order of the enum.
        /// </summary>
        public static List<ObjectType> ObjectTypeMaskToObjectTypes(this ObjectTypeMask _mask)
        {
            return _Masks.Where(kv => (_mask & kv.Value) == kv.Value).Select(kv => kv.Key).OrderBy(ot => (int)ot).ToList();
        }

        /// <summary>
        /// Every value of the flags enum T that contains all bits of the given value: the given value
        /// combined with each subset of the remaining defined bits.
        /// </summary>
        public static IEnumerable<T> GetAllPossibleCombinationWith<T>(this T _value) where T : struct, Enum
        {
            long value = Convert.ToInt64(_value);
            long all = 0;
            foreach (object v in Enum.GetValues(typeof(T)))
            {
                all |= Convert.ToInt64(v);
            }
            long rest = all & ~value;
            // walk through all subsets of the remaining bits
            long subset = rest;
            while (true)
            {
                yield return (T)Enum.ToObject(typeof(T), value | subset);
                if (subset == 0)
                {
                    break;
                }
                subset = (subset - 1) & rest;
            }
        }
    }
}
