using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.ProjectPlan;

namespace aqua.Dto.Utils
{
    public static class GenericHelper
    {
        /// <summary>
        /// The name itself if no existing name equals it (ignoring case), else the name with the
        /// smallest free counter: "Name (2)", "Name (3)", ...
        /// </summary>
        public static string GetNextAvailableName(string _name, IEnumerable<string> _existingNames)
        {
            var existing = new HashSet<string>((_existingNames ?? Enumerable.Empty<string>()).Where(n => n != null), StringComparer.OrdinalIgnoreCase);
            if (!existing.Contains(_name ?? string.Empty))
            {
                return _name;
            }
            for (int counter = 2; ; counter++)
            {
                string candidate = string.Format("{0} ({1})", _name, counter);
                if (!existing.Contains(candidate))
                {
                    return candidate;
                }
            }
        }

        /// <summary>A name not used by any of the items (see GetNextAvailableName).</summary>
        public static string GetNextAvailableObjectName(string _name, IEnumerable<aquaThinBaseObject> _existingObjects)
        {
            return GetNextAvailableName(_name, (_existingObjects ?? Enumerable.Empty<aquaThinBaseObject>()).Select(o => o.Name));
        }

        /// <summary>A name not used by any of the project plans (see GetNextAvailableName).</summary>
        public static string GetNextAvailableObjectName(string _name, IEnumerable<aqua.Dto.ProjectPlan.ProjectPlan> _existingPlans)
        {
            return GetNextAvailableName(_name, (_existingPlans ?? Enumerable.Empty<aqua.Dto.ProjectPlan.ProjectPlan>()).Select(p => p.Name));
        }
    }
}
