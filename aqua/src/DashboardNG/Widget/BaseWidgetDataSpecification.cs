using System;
using aqua.Dto;

namespace aqua.DashboardNG.Widget
{
    /// <summary>
    /// What a dashboard widget shows; the subclasses hold the settings of each widget kind.
    /// </summary>
    [Serializable]
    public class BaseWidgetDataSpecification
    {
        /// <summary>
        /// The item type the widget shows, as the name of an <see cref="ObjectType"/> (e.g. "TestCase").
        /// </summary>
        public string ItemType { get; set; }

        /// <summary>
        /// <see cref="ItemType"/> as object type.
        /// </summary>
        /// <exception cref="ArgumentException">if the item type is no object type</exception>
        public ObjectType ItemTypeAsObjectType
        {
            get { return (ObjectType)Enum.Parse(typeof(ObjectType), ItemType, true); }
        }
    }
}
