using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.Dto.Reports;
using log4net;

namespace aqua.DataAccess.Reports
{
    /// <summary>
    /// The items that depend on given items (first-level dependencies in both directions, items in the recycle
    /// bin left out), read once when the mapping is made. With an object type only dependent items of that type
    /// count. Needs an open session.
    /// </summary>
    public class DependencyMapping
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(DependencyMapping));

        /// <summary>
        /// Source item id -> dependent items, in the order the dependencies were read, each once. Every source
        /// id has an entry (empty without dependencies).
        /// </summary>
        private readonly Dictionary<int, IList<aquaThinBaseObject>> _Mapping = new Dictionary<int, IList<aquaThinBaseObject>>();

        /// <summary>
        /// Dependent items of every type.
        /// </summary>
        public DependencyMapping(IList<int> _sourceObjectIds)
            : this(_sourceObjectIds, null)
        {
        }

        /// <summary>
        /// Dependent items of the given type only.
        /// </summary>
        public DependencyMapping(IList<int> _sourceObjectIds, ObjectType? _targetType)
        {
            foreach (int sourceId in _sourceObjectIds.Distinct())
            {
                var targets = new List<aquaThinBaseObject>();
                foreach (Dependency dependency in DependencyDataManager.GetFirstLevelDependencyInfoByObject(sourceId))
                {
                    aquaThinBaseObject target = dependency.ItemA != null && dependency.ItemA.Id == sourceId ? dependency.ItemB : dependency.ItemA;
                    if (target == null || target.Id == sourceId)
                        continue;
                    if (_targetType != null && target.ObjectType != _targetType.Value)
                        continue;
                    if (targets.All(t => t.Id != target.Id))
                        targets.Add(target);
                }
                _Mapping[sourceId] = targets;
            }
            _Log.DebugFormat("Dependency mapping read for {0} items", _Mapping.Count);
        }

        /// <summary>
        /// Source item id -> dependent items.
        /// </summary>
        public IDictionary<int, IList<aquaThinBaseObject>> GetMapping()
        {
            return _Mapping;
        }

        /// <summary>
        /// The ids of all dependent items, each once.
        /// </summary>
        public IList<int> GetTargetObjectIds()
        {
            return _Mapping.Values.SelectMany(targets => targets).Select(t => t.Id).Distinct().ToList();
        }

        /// <summary>
        /// Source item id -> the report items (of a report made for <see cref="GetTargetObjectIds"/>) of its
        /// dependent items. Dependent items missing from the report (e.g. not visible to the user) are left out.
        /// </summary>
        public IDictionary<int, IList<T>> GetMapping<T>(IList<T> _reportItems) where T : ReportItem
        {
            var itemsById = new Dictionary<int, T>();
            foreach (T item in _reportItems)
            {
                itemsById[item.Id] = item;
            }

            var result = new Dictionary<int, IList<T>>();
            foreach (var entry in _Mapping)
            {
                IList<T> items = new List<T>();
                foreach (aquaThinBaseObject target in entry.Value)
                {
                    T item;
                    if (itemsById.TryGetValue(target.Id, out item))
                        items.Add(item);
                }
                result[entry.Key] = items;
            }
            return result;
        }
    }
}
