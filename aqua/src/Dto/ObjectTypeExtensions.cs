using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using aqua.Dto.Reports;

namespace aqua.Dto
{
    /// <summary>
    /// Helpers on <see cref="ObjectType"/>.
    /// </summary>
    public static class ObjectTypeExtensions
    {
        private static readonly ConcurrentDictionary<ObjectType, Type> _ReportItemTypes = new ConcurrentDictionary<ObjectType, Type>();

        /// <summary>
        /// The report item class of an item type: the <see cref="ReportItem"/> named after the type
        /// (e.g. TestCaseReportItem). The report items live in the server assemblies, so they are
        /// looked up among the loaded assemblies; a type without report item throws ArgumentException.
        /// </summary>
        public static Type GetReportItemType(this ObjectType _objectType)
        {
            return _ReportItemTypes.GetOrAdd(_objectType, FindReportItemType);
        }

        private static Type FindReportItemType(ObjectType _objectType)
        {
            string name = _objectType + "ReportItem";
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                Type found = types.FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(ReportItem).IsAssignableFrom(t));
                if (found != null)
                {
                    return found;
                }
            }
            throw new ArgumentException("No report item class for object type " + _objectType, nameof(_objectType));
        }
    }
}
