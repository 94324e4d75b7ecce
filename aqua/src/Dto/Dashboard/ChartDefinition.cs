using System;
using System.Collections.Generic;
using aqua.Dto.Dashboard.PostProcessor;

namespace aqua.Dto.Dashboard
{
    [Serializable]
    public class ChartDefinition
    {
        public virtual int Id { get; set; }
        public virtual ObjectType ObjectType { get; set; }
        public virtual string XAxisProperty { get; set; }
        public virtual string GroupByProperty { get; set; }
        public virtual string FilterExpression { get; set; }
        public virtual string FilterDisplay { get; set; }
        /// <summary>The user view the filter was taken from; null once the chart is unlinked from it.</summary>
        public virtual int? UserViewId { get; set; }
        /// <summary>Further chart switches by name (see ChartSwitch), e.g. XAxisScale -> Week.</summary>
        public virtual IDictionary<string, string> AdditionalOptions { get; set; } = new Dictionary<string, string>();

        /// <summary>A chart without x-axis property counts by the group-by property only.</summary>
        public virtual bool IsOneDimensional()
        {
            return string.IsNullOrEmpty(XAxisProperty);
        }

        public virtual string GetAdditionalOptionValue(string _option)
        {
            string value;
            if (AdditionalOptions != null && AdditionalOptions.TryGetValue(_option, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>An unsaved copy (Id 0) with its own option dictionary.</summary>
        public virtual ChartDefinition GetTransientCopy()
        {
            var copy = (ChartDefinition)MemberwiseClone();
            copy.Id = 0;
            copy.AdditionalOptions = AdditionalOptions == null ? null : new Dictionary<string, string>(AdditionalOptions);
            return copy;
        }
    }
}
